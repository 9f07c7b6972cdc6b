using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Liest die param.ini eines Kassenverzeichnisses.
    /// ErrorNumber: 0 ok, -1 file not found, -2 could not be read.
    /// </summary>
    public class clsReadParam
    {
        #region Constructor
        public clsReadParam(string paramIniPath)
        {
            Lizenzname = "";
            ModulItems = new List<ModulItem>();

            if (!File.Exists(paramIniPath))
            {
                ErrorNumber = -1;
                ErrorMessage = "Datei nicht vorhanden: " + paramIniPath;
                return;
            }

            IniFile paramIni;
            try
            {
                paramIni = new IniFile(paramIniPath);
            }
            catch (Exception ex)
            {
                ErrorNumber = -2;
                ErrorMessage = ex.Message;
                return;
            }

            FiskalPfadSqlite = paramIni.ReadValue("FISKAL", "PFADSQLITE");
            FiskalCashboxID = paramIni.ReadValue("FISKAL", "CASHBOXID");
            Lizenzname = paramIni.ReadValue("LIZENZ", "NAME");

            DateTime uhrzeit;
            if (DateTime.TryParseExact(paramIni.ReadValue("TA", "UHRZEIT"), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out uhrzeit))
            {
                TAUhrzeit = uhrzeit;
            }

            PRSTARTPfad = paramIni.ReadValue("PRSTART", "PFAD");
            if (string.IsNullOrEmpty(PRSTARTPfad))
            {
                PRSTARTPfad = Path.GetDirectoryName(paramIniPath) + "\\PRSTART";
            }

            // MODULn=ModulName;WsNr, in der Reihenfolge von n
            var module = new SortedList<int, string>();
            foreach (var entry in paramIni.ReadSection("MODULE"))
            {
                int number;
                if (entry.Key.StartsWith("MODUL", StringComparison.OrdinalIgnoreCase) && int.TryParse(entry.Key.Substring(5), out number))
                {
                    module[number] = entry.Value;
                }
            }

            foreach (string value in module.Values)
            {
                string[] parts = value.Split(';');
                ModulItems.Add(new ModulItem
                {
                    ModulName = parts[0].Trim(),
                    WsNr = parts.Length > 1 ? parts[1].Trim() : ""
                });
            }
        }
        #endregion

        #region Properties
        public int ErrorNumber { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// [FISKAL] PFADSQLITE
        /// </summary>
        public string FiskalPfadSqlite { get; set; }

        /// <summary>
        /// [FISKAL] CASHBOXID
        /// </summary>
        public string FiskalCashboxID { get; set; }

        /// <summary>
        /// [LIZENZ] NAME, "" when missing
        /// </summary>
        public string Lizenzname { get; set; }

        /// <summary>
        /// [TA] UHRZEIT=HH:mm (today with that time), null when missing or not a time
        /// </summary>
        public DateTime? TAUhrzeit { get; set; }

        /// <summary>
        /// [PRSTART] PFAD, default {Kassenverzeichnis}\PRSTART
        /// </summary>
        public string PRSTARTPfad { get; set; }

        /// <summary>
        /// [MODULE] MODULn=ModulName;WsNr in order of n
        /// </summary>
        public List<ModulItem> ModulItems { get; set; }
        #endregion
    }
}
