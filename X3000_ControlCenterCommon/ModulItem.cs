using System.IO;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Ein Modul der Kassensoftware: das Programm {Kassenverzeichnis}\{ModulName}.exe mit seiner WsNr.
    /// </summary>
    public class ModulItem
    {
        #region Properties
        public string ModulName { get; set; }

        public string WsNr { get; set; }

        /// <summary>
        /// Rechner, auf dem das Modul läuft
        /// </summary>
        public string MachineName { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// The file that a running module holds open in the PRSTART directory.
        /// </summary>
        public string GetPRSTARTFilename()
        {
            return $"{ModulName}{WsNr}.prstart";
        }

        /// <summary>
        /// Running: the PRSTART file exists and cannot be opened for writing.
        /// </summary>
        public bool IsRunning(string prstartDirectory)
        {
            string prstartFile = prstartDirectory + "\\" + GetPRSTARTFilename();

            if (!File.Exists(prstartFile))
            {
                return false;
            }

            try
            {
                using (new FileStream(prstartFile, FileMode.Open, FileAccess.Write, FileShare.None))
                {
                }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Asks the module to end by writing {Kassenverzeichnis}\end{ModulName}{WsNr}.bew.
        /// </summary>
        public void Stop(string kassenverzeichnis)
        {
            File.WriteAllText(kassenverzeichnis + "\\end" + ModulName + WsNr + ".bew", string.Empty);
        }
        #endregion
    }
}
