using System;
using System.Collections.Generic;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Einstellungen eines Kassenverzeichnisses, gespeichert als ControlCenterSettings{WSNR}.xml
    /// (ControlCenterSettings{WSNR}{folder}.xml with several directories).
    /// The public properties are written with XmlSerializer; the file name itself is not stored.
    /// </summary>
    public class ControlCenterSettings : XmlFile
    {
        #region Constructor
        public ControlCenterSettings()
        {
        }

        public ControlCenterSettings(string fileName) : base(fileName)
        {
        }
        #endregion

        #region Properties
        public string Kassenverzeichnis { get; set; } = "";

        public bool IsMainDirectory { get; set; }

        /// <summary>
        /// Wartezeit in ms zwischen zwei Modulstarts
        /// </summary>
        public string DelayMs { get; set; } = "0";

        /// <summary>
        /// Wartezeit in ms vor dem ersten Start
        /// </summary>
        public string DelayStartMs { get; set; } = "0";

        /// <summary>
        /// Module in Startreihenfolge
        /// </summary>
        public List<ModulItem> ModulItems { get; set; } = new List<ModulItem>();

        public List<MachineItem> MachineItems { get; set; } = new List<MachineItem>();

        public List<CustomAppItem> CustomAppItems { get; set; } = new List<CustomAppItem>();

        public string PRSTARTDirectory { get; set; }

        public string Lizenzname { get; set; } = "";

        public string X3000ServiceName { get; set; }

        public DateTime? TAUhrzeit { get; set; }

        public bool WKCSetup { get; set; }
        #endregion
    }
}
