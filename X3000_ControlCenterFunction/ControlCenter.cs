using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using X3000_ControlCenterCommon;

namespace X3000_ControlCenterFunction
{
    public static class ControlCenter
    {
        /// <summary>
        /// Ist eine Netzwerkverbindung verfügbar
        /// </summary>
        public static bool HasInternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Erstellt auf dem Desktop je Modul eine Verknüpfung auf {Kassenverzeichnis}\{ModulName}.exe mit der WsNr als Argument
        /// </summary>
        public static void CreateIcons(List<ModulItem> modulItems, string kassenverzeichnis)
        {
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            dynamic shell = createShell();

            foreach (ModulItem item in modulItems)
            {
                dynamic lnk = shell.CreateShortcut(desktopDir + "\\" + item.ModulName + " " + item.WsNr + ".lnk");
                lnk.Description = item.ModulName + " " + item.WsNr;
                lnk.WorkingDirectory = kassenverzeichnis;
                lnk.TargetPath = kassenverzeichnis + "\\" + item.ModulName + ".exe";
                lnk.Arguments = item.WsNr;
                lnk.Save();
            }
        }

        /// <summary>
        /// Löscht die Verknüpfungen auf exeName aus dem Autostart-Ordner des Benutzers und dem allgemeinen Autostart-Ordner
        /// </summary>
        public static void DeleteShortcutsFromStartupFolders(string exeName)
        {
            dynamic shell = createShell();

            foreach (string startupDir in new[] { Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                                                  Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) })
            {
                if (!Directory.Exists(startupDir))
                {
                    continue;
                }

                foreach (string shortcut in Directory.GetFiles(startupDir, "*.lnk"))
                {
                    string targetPath = shell.CreateShortcut(shortcut).TargetPath;
                    if (string.Equals(Path.GetFileName(targetPath), exeName, StringComparison.OrdinalIgnoreCase))
                    {
                        File.Delete(shortcut);
                    }
                }
            }
        }

        /// <summary>
        /// Windows Script Host Shell-Objekt (WScript.Shell), das die .lnk-Dateien liest und schreibt
        /// </summary>
        private static dynamic createShell()
        {
            return Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
        }
    }
}
