using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using X3000_ControlCenterCommon;

namespace X3000_ControlCenterFunction
{
    public static class X3000
    {
        #region Module beenden
        /// <summary>
        /// Schreibt {Kassenverzeichnis}\endall.bew und wartet, bis keine PRSTART-Datei mehr offen gehalten wird.
        /// </summary>
        /// <returns>true wenn alle Module beendet sind (endall.bew wird entfernt), false nach Ablauf von timeoutMs (endall.bew bleibt)</returns>
        public static async Task<bool> EndAll(string kassenverzeichnis, int timeoutMs)
        {
            string endAllFile = kassenverzeichnis + "\\endall.bew";
            string prstartDirectory = new clsReadParam(kassenverzeichnis + "\\param.ini").PRSTARTPfad ?? kassenverzeichnis + "\\PRSTART";

            File.WriteAllText(endAllFile, string.Empty);

            Stopwatch stopwatch = Stopwatch.StartNew();
            while (isAnyModuleRunning(prstartDirectory))
            {
                if (stopwatch.ElapsedMilliseconds >= timeoutMs)
                {
                    return false;
                }
                await Task.Delay(250);
            }

            File.Delete(endAllFile);
            return true;
        }

        /// <summary>
        /// Entfernt {Kassenverzeichnis}\endall.bew, damit die Module wieder gestartet werden können
        /// </summary>
        public static void DeleteEndAll(string kassenverzeichnis)
        {
            string endAllFile = kassenverzeichnis + "\\endall.bew";
            if (File.Exists(endAllFile))
            {
                File.Delete(endAllFile);
            }
        }

        /// <summary>
        /// Beendet alle Prozesse dieses PCs, deren Name mit X3000 beginnt, außer dem ControlCenter, dem X3000Service und sich selbst
        /// </summary>
        public static void KillAllProcesses()
        {
            int ownId = Process.GetCurrentProcess().Id;

            foreach (Process process in Process.GetProcesses())
            {
                string name = process.ProcessName;
                if (process.Id != ownId &&
                    name.StartsWith("X3000", StringComparison.OrdinalIgnoreCase) &&
                    !name.StartsWith("X3000ControlCenter", StringComparison.OrdinalIgnoreCase) &&
                    !name.StartsWith("X3000Service", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        process.Kill();
                        process.WaitForExit(10000);
                    }
                    catch (Exception)
                    {
                        // Der Prozess ist bereits beendet oder darf nicht beendet werden
                    }
                }
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Ein Modul läuft, solange es seine PRSTART-Datei zum Schreiben geöffnet hält
        /// </summary>
        private static bool isAnyModuleRunning(string prstartDirectory)
        {
            if (!Directory.Exists(prstartDirectory))
            {
                return false;
            }

            return Directory.GetFiles(prstartDirectory, "*.prstart").Any(file =>
            {
                try
                {
                    using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        return false;
                    }
                }
                catch (FileNotFoundException)
                {
                    return false;
                }
                catch (IOException)
                {
                    return true;
                }
            });
        }
        #endregion
    }
}
