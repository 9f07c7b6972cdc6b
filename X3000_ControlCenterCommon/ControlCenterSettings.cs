using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Einstellungen eines Kassenverzeichnisses, gespeichert als ControlCenterSettings{WSNR}.xml
    /// (ControlCenterSettings{WSNR}{folder}.xml with several directories).
    /// The public properties are written with XmlSerializer; the file name itself is not stored.
    /// </summary>
    public class ControlCenterSettings
    {
        #region Private Fields
        private string _fileName;
        #endregion

        #region Constructor
        public ControlCenterSettings()
        {
            ModulItems = new List<ModulItem>();
            MachineItems = new List<MachineItem>();
            CustomAppItems = new List<CustomAppItem>();
            Lizenzname = "";
            DelayMs = "0";
            DelayStartMs = "0";
        }

        public ControlCenterSettings(string fileName) : this()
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

        public string Kassenverzeichnis { get; set; }

        public bool IsMainDirectory { get; set; }

        /// <summary>
        /// Wartezeit in ms zwischen zwei Modulstarts
        /// </summary>
        public string DelayMs { get; set; }

        /// <summary>
        /// Wartezeit in ms vor dem ersten Start
        /// </summary>
        public string DelayStartMs { get; set; }

        /// <summary>
        /// Module in Startreihenfolge
        /// </summary>
        public List<ModulItem> ModulItems { get; set; }

        public List<MachineItem> MachineItems { get; set; }

        public List<CustomAppItem> CustomAppItems { get; set; }

        public string PRSTARTDirectory { get; set; }

        public string Lizenzname { get; set; }

        public string X3000ServiceName { get; set; }

        public DateTime? TAUhrzeit { get; set; }

        public bool WKCSetup { get; set; }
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
                ControlCenterSettings settings;
                using (var stream = new FileStream(_fileName, FileMode.Open, FileAccess.Read))
                {
                    settings = (ControlCenterSettings)new XmlSerializer(typeof(ControlCenterSettings)).Deserialize(stream);
                }

                Kassenverzeichnis = settings.Kassenverzeichnis;
                IsMainDirectory = settings.IsMainDirectory;
                DelayMs = settings.DelayMs;
                DelayStartMs = settings.DelayStartMs;
                ModulItems = settings.ModulItems ?? new List<ModulItem>();
                MachineItems = settings.MachineItems ?? new List<MachineItem>();
                CustomAppItems = settings.CustomAppItems ?? new List<CustomAppItem>();
                PRSTARTDirectory = settings.PRSTARTDirectory;
                Lizenzname = settings.Lizenzname ?? "";
                X3000ServiceName = settings.X3000ServiceName;
                TAUhrzeit = settings.TAUhrzeit;
                WKCSetup = settings.WKCSetup;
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
                    new XmlSerializer(typeof(ControlCenterSettings)).Serialize(stream, this);
                }
            }
            catch (Exception ex)
            {
                ErrorNumber = -3;
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Changes the file that this object reads and writes (after the file was renamed).
        /// </summary>
        public void ChangeFilename(string fileName)
        {
            _fileName = fileName;
        }
        #endregion
    }
}
