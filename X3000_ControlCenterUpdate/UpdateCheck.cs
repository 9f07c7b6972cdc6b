using System;
using System.Diagnostics;
using System.IO;

namespace X3000_ControlCenterUpdate
{
    /// <summary>
    /// Prüft, ob das Pelrivex Portal eine neuere Version bereitstellt als die installierte
    /// </summary>
    public static class UpdateCheck
    {
        #region Prüfungen
        /// <summary>
        /// True, wenn die Version des Portals neuer ist als die des laufenden Servers
        /// </summary>
        public static bool ControlCenterServer(string appVersion, string newVersion)
        {
            return isNewer(parse(appVersion), newVersion);
        }

        /// <summary>
        /// True, wenn die Version des Portals neuer ist als der installierte Client des Kassenverzeichnisses; ohne Kassenverzeichnis immer false
        /// </summary>
        public static bool ControlCenterClients(string kassenverzeichnis, string newVersion)
        {
            if (string.IsNullOrEmpty(kassenverzeichnis))
            {
                return false;
            }

            return isNewer(fileVersion($@"{kassenverzeichnis}\X3000ControlCenterClient\X3000ControlCenterClient.exe"), newVersion);
        }

        /// <summary>
        /// True, wenn eines der Programme des X3000Service im Portal neuer ist; ohne Dienstnamen immer false
        /// </summary>
        public static bool X3000Service(string serviceName, string kassenverzeichnis, string newVersionCCUpdate, string newVersionX3000Service, string newVersionGMBFtoRCHb, string newVersionCCMonitor)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return false;
            }

            string serviceDir = $@"{kassenverzeichnis}\X3000Service";
            return isNewer(fileVersion($@"{serviceDir}\X3000ControlCenterUpdate.exe"), newVersionCCUpdate)
                || isNewer(fileVersion($@"{serviceDir}\X3000Service.exe"), newVersionX3000Service)
                || isNewer(fileVersion($@"{serviceDir}\GMBFtoRCHb.exe"), newVersionGMBFtoRCHb)
                || isNewer(fileVersion($@"{serviceDir}\X3000ControlCenterMonitor.exe"), newVersionCCMonitor);
        }
        #endregion

        #region Hilfsfunktionen
        private static bool isNewer(Version installed, string newVersion)
        {
            return parse(newVersion) > installed;
        }

        /// <summary>
        /// Nicht lesbare Versionen zählen als 0.0.0.0
        /// </summary>
        private static Version parse(string version)
        {
            Version result;
            return Version.TryParse(version, out result) ? result : new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Dateiversion der installierten Datei; eine fehlende Datei zählt als 0.0.0.0
        /// </summary>
        private static Version fileVersion(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return new Version(0, 0, 0, 0);
            }

            FileVersionInfo info = FileVersionInfo.GetVersionInfo(fileName);
            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }
        #endregion
    }
}
