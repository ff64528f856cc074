// Stand-in for the host's settings: connection string, folders and MariaDB address from environment variables, with defaults.
using System;
using System.IO;

namespace Elrovia
{
    public class ElroviaSettings
    {
        private readonly string _DataPath;

        public ElroviaSettings()
        {
            _DataPath = Read("ELROVIA_DATAPATH", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Elrovia", "Daten"));
            ConnectionString = Read("ELROVIA_CONNECTIONSTRING", "Data Source=127.0.0.1,14330;Initial Catalog=elster;User ID=elster;Password=elster");
            ElsterLogPath = Read("ELROVIA_ELSTERLOGPATH", Path.Combine(_DataPath, "Elster", "Log"));
            HelpPath = Read("ELROVIA_HELPPATH", Path.Combine(_DataPath, "Hilfe"));
            PortalRoot = Read("ELROVIA_PORTALROOT", Path.Combine(_DataPath, "Portal"));
            ArchivRoot = Read("ELROVIA_ARCHIVROOT", Path.Combine(_DataPath, "Archiv"));
            MariaDbHost = Read("ELROVIA_MARIADB_HOST", "127.0.0.1");
            MariaDbPort = Read("ELROVIA_MARIADB_PORT", "3306");
            FontDir = Read("ELROVIA_FONTDIR", "/usr/share/fonts/truetype/dejavu");
        }

        public string ConnectionString { get; }

        public string ElsterLogPath { get; }

        public string HelpPath { get; }

        /// <summary>
        /// Root folder of the portal stand-in.
        /// </summary>
        public string PortalRoot { get; }

        /// <summary>
        /// Root folder of the archive stand-in.
        /// </summary>
        public string ArchivRoot { get; }

        /// <summary>
        /// Host and port of the MariaDB behind the SQL Server stand-in.
        /// </summary>
        public string MariaDbHost { get; }

        public string MariaDbPort { get; }

        /// <summary>
        /// Folder of the DejaVu fonts (Debian's fonts-dejavu-core by default).
        /// </summary>
        public string FontDir { get; }

        public string DataPath()
        {
            return _DataPath;
        }

        private static string Read(string variable, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
