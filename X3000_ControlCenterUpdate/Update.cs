using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using X3000_ControlCenterCommon;
using X3000_ControlCenterFunction;

namespace X3000_ControlCenterUpdate
{
    /// <summary>
    /// Aktualisiert Server, Clients, X3000Service und die Kassensoftware aus den Paketen des Pelrivex Portals
    /// </summary>
    public static class Update
    {
        /// <summary>
        /// Logbuch des PELRIVEX X3000 Updates, relativ zum Arbeitsverzeichnis
        /// </summary>
        public const string X3000LogFile = @"update\MELZERX3000_Update.log";

        #region X3000ControlCenter
        /// <summary>
        /// Neueste Version des Servers ins Programmverzeichnis; ersetzte Dateien werden zuvor in *.old umbenannt
        /// </summary>
        public static void ControlCenterServer()
        {
            var portal = new PelrivexPortalIF();
            portal.GetAllVersions().GetAwaiter().GetResult();

            string zipFile = download(portal, 11, portal.Versions[11]);
            unpack(zipFile, Directory.GetCurrentDirectory(), true, null);
        }

        /// <summary>
        /// Die angegebene Version des Clients in {Kassenverzeichnis}\X3000ControlCenterClient
        /// </summary>
        public static void ControlCenterClients(string kassenverzeichnis, string version)
        {
            string zipFile = download(new PelrivexPortalIF(), 14, version);
            unpack(zipFile, $@"{kassenverzeichnis}\X3000ControlCenterClient", false, null);
        }

        /// <summary>
        /// Stoppt den Dienst, entpackt die neuesten Pakete seiner Programme, die das Portal anbietet, in {Kassenverzeichnis}\X3000Service und startet ihn wieder
        /// </summary>
        public static async Task X3000ServiceAsync(string kassenverzeichnis, string serviceName)
        {
            await ServiceManager.StopServiceAsync(serviceName, 60);

            var portal = new PelrivexPortalIF();
            await portal.GetAllVersions();

            // X3000ControlCenterUpdate, X3000Service, GMBFtoRCHb, X3000ControlCenterMonitor
            foreach (int productId in new[] { 6, 7, 15, 18 }.Where(portal.Versions.ContainsKey))
            {
                string zipFile = download(portal, productId, portal.Versions[productId]);
                unpack(zipFile, $@"{kassenverzeichnis}\X3000Service", false, null);
            }

            await ServiceManager.StartServiceAsync(serviceName, 60);
        }
        #endregion

        #region PELRIVEX X3000
        /// <summary>
        /// Hängt eine Zeile mit Zeitstempel an das Logbuch des PELRIVEX X3000 Updates an
        /// </summary>
        public static void X3000Log(string message)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(X3000LogFile));
            File.AppendAllText(X3000LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
        }

        /// <summary>
        /// Lädt das Paket der Kassensoftware nach tmp\X3000_{version}.zip und gibt dessen Pfad zurück
        /// </summary>
        public static async Task<string> X3000DownloadAsync(string version)
        {
            string zipFile = $@"{Directory.GetCurrentDirectory()}\tmp\X3000_{version}.zip";
            X3000Log($"Lade PELRIVEX X3000 Version {version} herunter");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(zipFile));
                await new PelrivexPortalIF().Download(1, version, zipFile);
            }
            catch (Exception ex)
            {
                X3000Log($"Download fehlgeschlagen: {ex.Message}");
                throw;
            }
            X3000Log($"Download abgeschlossen: {zipFile}");
            return zipFile;
        }

        /// <summary>
        /// Beendet alle Module des Kassenverzeichnisses und entpackt das Paket hinein; false, wenn die Module nicht beendet wurden
        /// </summary>
        public static async Task<bool> X3000Async(string kassenverzeichnis, string zipFile, IProgress<int> progress)
        {
            try
            {
                X3000Log($"Beende alle Module in {kassenverzeichnis}");
                if (!await X3000.EndAll(kassenverzeichnis, 60000))
                {
                    X3000Log($"Module in {kassenverzeichnis} konnten nicht beendet werden, Update abgebrochen");
                    return false;
                }

                X3000Log($"Entpacke {zipFile} nach {kassenverzeichnis}");
                await Task.Run(() => unpack(zipFile, kassenverzeichnis, false, progress));
                X3000Log($"Update von {kassenverzeichnis} abgeschlossen");
                return true;
            }
            catch (Exception ex)
            {
                X3000Log($"Fehler beim Update von {kassenverzeichnis}: {ex.Message}");
                throw;
            }
        }
        #endregion

        #region Hilfsfunktionen
        /// <summary>
        /// Lädt ein Paket des Portals nach tmp\{productId}_{version}.zip im Arbeitsverzeichnis
        /// </summary>
        private static string download(PelrivexPortalIF portal, int productId, string version)
        {
            string zipFile = $@"{Directory.GetCurrentDirectory()}\tmp\{productId}_{version}.zip";
            Directory.CreateDirectory(Path.GetDirectoryName(zipFile));
            portal.Download(productId, version, zipFile).GetAwaiter().GetResult();
            return zipFile;
        }

        /// <summary>
        /// Entpackt jeden Eintrag (überschreibend) und meldet den Fortschritt in Prozent;
        /// mit renameToOld wird eine vorhandene Datei zuvor in *.old umbenannt
        /// </summary>
        private static void unpack(string zipFile, string targetDirectory, bool renameToOld, IProgress<int> progress)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                progress?.Report(0);
                int count = 0;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = $@"{targetDirectory}\{entry.FullName}";
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (renameToOld && File.Exists(target))
                        {
                            File.Delete(target + ".old");
                            File.Move(target, target + ".old");
                        }
                        entry.ExtractToFile(target, true);
                    }
                    progress?.Report(++count * 100 / archive.Entries.Count);
                }
            }
        }
        #endregion
    }
}
