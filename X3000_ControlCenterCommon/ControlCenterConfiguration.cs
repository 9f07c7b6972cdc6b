using System;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Konfiguration des Control Centers, gespeichert als ControlCenterConfiguration{WSNR}.xml.
    /// The public properties are written with XmlSerializer; the file name itself is not stored.
    /// </summary>
    public class ControlCenterConfiguration : XmlFile
    {
        #region Constructor
        public ControlCenterConfiguration()
        {
        }

        public ControlCenterConfiguration(string fileName) : base(fileName)
        {
        }
        #endregion

        #region Properties
        public string WsNr { get; set; }

        public bool Fullscreen { get; set; }

        public bool UnlockOnStartUp { get; set; }

        public string LockingPassword { get; set; }

        /// <summary>
        /// true: package from the portal, false: zip from UpdateDownloadPath
        /// </summary>
        public bool UpdateDownload { get; set; } = true;

        public string UpdateDownloadPath { get; set; }

        public bool AutoUpdate { get; set; }

        /// <summary>
        /// Date and time of the planned automatic update
        /// </summary>
        public DateTime? AutoUpdateTime { get; set; }
        #endregion
    }
}
