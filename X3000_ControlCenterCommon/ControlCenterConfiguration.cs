using System;
using System.IO;
using System.Xml.Serialization;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Konfiguration des Control Centers, gespeichert als ControlCenterConfiguration{WSNR}.xml.
    /// The public properties are written with XmlSerializer; the file name itself is not stored.
    /// </summary>
    public class ControlCenterConfiguration
    {
        #region Private Fields
        private string _fileName;
        #endregion

        #region Constructor
        public ControlCenterConfiguration()
        {
        }

        public ControlCenterConfiguration(string fileName)
        {
            _fileName = fileName;
        }
        #endregion

        #region Properties
        /// <summary>
        /// 0 ok, -1 file not found, -2 could not be read or parsed, -3 could not be written
        /// </summary>
        [XmlIgnore]
        public int ErrorNumber { get; set; }

        [XmlIgnore]
        public string ErrorMessage { get; set; }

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

        #region Methods
        /// <summary>
        /// Fills this object's properties from the file.
        /// </summary>
        public void Read()
        {
            ErrorNumber = 0;
            ErrorMessage = null;

            if (!File.Exists(_fileName))
            {
                ErrorNumber = -1;
                ErrorMessage = "Datei nicht vorhanden: " + _fileName;
                return;
            }

            try
            {
                ControlCenterConfiguration config;
                using (var stream = new FileStream(_fileName, FileMode.Open, FileAccess.Read))
                {
                    config = (ControlCenterConfiguration)new XmlSerializer(typeof(ControlCenterConfiguration)).Deserialize(stream);
                }

                WsNr = config.WsNr;
                Fullscreen = config.Fullscreen;
                UnlockOnStartUp = config.UnlockOnStartUp;
                LockingPassword = config.LockingPassword;
                UpdateDownload = config.UpdateDownload;
                UpdateDownloadPath = config.UpdateDownloadPath;
                AutoUpdate = config.AutoUpdate;
                AutoUpdateTime = config.AutoUpdateTime;
            }
            catch (Exception ex)
            {
                ErrorNumber = -2;
                ErrorMessage = ex.Message;
            }
        }

        public void Save()
        {
            ErrorNumber = 0;
            ErrorMessage = null;

            try
            {
                using (var stream = new FileStream(_fileName, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(typeof(ControlCenterConfiguration)).Serialize(stream, this);
                }
            }
            catch (Exception ex)
            {
                ErrorNumber = -3;
                ErrorMessage = ex.Message;
            }
        }
        #endregion
    }
}
