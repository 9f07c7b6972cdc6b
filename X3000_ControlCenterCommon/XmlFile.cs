using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Eine XML-Datei des Control Centers: die öffentlichen Eigenschaften der Klasse, geschrieben mit XmlSerializer.
    /// The file name itself is not stored.
    /// </summary>
    public abstract class XmlFile
    {
        #region Private Fields
        private string _fileName;
        #endregion

        #region Constructor
        protected XmlFile()
        {
        }

        protected XmlFile(string fileName)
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
                object stored;
                using (var stream = new FileStream(_fileName, FileMode.Open, FileAccess.Read))
                {
                    stored = new XmlSerializer(GetType()).Deserialize(stream);
                }

                foreach (PropertyInfo property in GetType().GetProperties().Where(p => p.CanWrite && !p.IsDefined(typeof(XmlIgnoreAttribute))))
                {
                    property.SetValue(this, property.GetValue(stored));
                }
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
                    new XmlSerializer(GetType()).Serialize(stream, this);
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
