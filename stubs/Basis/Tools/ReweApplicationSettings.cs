// Stand-in for the host's installation settings (the host program is not here).
using System;

namespace Basis.Tools
{
    public enum SetupType
    {
        Unternehmensprogramm,
        Dokumente,
        Rechenzentrum,
        Standalone,
        Asp
    }

    public static class ReweApplicationSettings
    {
        /// <summary>
        /// Set by the host's part to force a setup type; null reads the environment.
        /// </summary>
        public static SetupType? SetupTypeOverride { get; set; }

        /// <summary>
        /// The override, else the environment variable ELROVIA_SETUPTYPE (name or number), else Unternehmensprogramm.
        /// </summary>
        public static SetupType GetSetupType()
        {
            if (SetupTypeOverride.HasValue)
            {
                return SetupTypeOverride.Value;
            }
            return Enum.TryParse(Environment.GetEnvironmentVariable("ELROVIA_SETUPTYPE"), true, out SetupType type)
                ? type : SetupType.Unternehmensprogramm;
        }
    }
}
