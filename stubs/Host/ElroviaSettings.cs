// Stand-in for the host's settings: connection string and folders from environment variables, with defaults under the user's folder.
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
