using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using NLog;
using X3000ControlCenterServer.Model.Global;

namespace X3000ControlCenterServer.Functions
{
    public static class Funktionen
    {
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

        /// <summary>
        /// Startet den X3000ControlCenter-Server mit seiner WSNR und den übergebenen Argumenten neu und beendet diese Instanz.
        /// </summary>
        public static void Restart(string args)
        {
            string arguments = $"{ConfigurationContainer.Instance.WSNR} {args}".Trim();
            logger.Info("X3000ControlCenter-Server wird neu gestartet | Args: " + arguments);

            App.ReleaseSingleInstance();

            Process.Start(new ProcessStartInfo($@"{Directory.GetCurrentDirectory()}\X3000ControlCenterServer.exe", arguments)
            {
                WorkingDirectory = Directory.GetCurrentDirectory()
            });

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Nach einem Update des X3000ControlCenter-Servers (Parameter "-c version=...").
        /// </summary>
        public static void PostUpdate(string oldVersion)
        {
            logger.Info($"X3000ControlCenter-Server wurde von Version {oldVersion} auf Version {Assembly.GetExecutingAssembly().GetName().Version} aktualisiert");
        }
    }
}
