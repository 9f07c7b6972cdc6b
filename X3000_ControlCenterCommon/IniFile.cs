using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Liest eine INI-Datei. Sections and keys are matched without regard to case, values are trimmed.
    /// A missing file has no values.
    /// </summary>
    public class IniFile
    {
        #region Private Fields
        private readonly Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Constructor
        public IniFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            Dictionary<string, string> section = ReadSection("");
            foreach (string rawLine in File.ReadAllLines(path, Encoding.Default))
            {
                string line = rawLine.Trim();

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!_sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        _sections.Add(name, section);
                    }
                    continue;
                }

                int index = line.IndexOf('=');
                if (index > 0 && !line.StartsWith(";"))
                {
                    section[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The key's value in the section, "" when missing.
        /// </summary>
        public string ReadValue(string section, string key)
        {
            string value;
            return ReadSection(section).TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// All keys of the section with their values (for clsReadParam's module list).
        /// </summary>
        internal Dictionary<string, string> ReadSection(string section)
        {
            Dictionary<string, string> values;
            if (!_sections.TryGetValue(section, out values))
            {
                values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                _sections.Add(section, values);
            }
            return values;
        }
        #endregion
    }
}
