// Stand-in for the host's ini file reader (the host program is not here).
using System;
using System.IO;

namespace Basis.Tools
{
    public class IniFileWrapper
    {
        private readonly string _IniPath;

        public IniFileWrapper(string iniPath)
        {
            _IniPath = iniPath;
        }

        /// <summary>
        /// The value of key in [section]; an empty string when the file, section or key is missing.
        /// </summary>
        public string GetIniValue(string section, string key)
        {
            if (!File.Exists(_IniPath))
            {
                return string.Empty;
            }

            bool inSection = false;
            foreach (string raw in File.ReadAllLines(_IniPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && !line.StartsWith(";") && line.IndexOf('=') > 0
                    && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}
