// Stand-in for the ERiC kernel's string resources: German captions from a dictionary (no .resx).
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Elrovia.Elster.MicroKernel
{
    public class Resources
    {
        internal Resources()
        {
        }

        public static ResourceManager ResourceManager { get; } = new Captions();

        public static string MSG_RemoveData => ResourceManager.GetString(nameof(MSG_RemoveData));

        public static string CMD_Settings => ResourceManager.GetString(nameof(CMD_Settings));

        public static string CMD_Protocols => ResourceManager.GetString(nameof(CMD_Protocols));

        public static string CMD_Preview => ResourceManager.GetString(nameof(CMD_Preview));

        public static string CMD_Protocol => ResourceManager.GetString(nameof(CMD_Protocol));

        public static string CMD_EricServerAnswer => ResourceManager.GetString(nameof(CMD_EricServerAnswer));

        public static string CMD_FetchAssessments => ResourceManager.GetString(nameof(CMD_FetchAssessments));

        public static string CMD_Steuerkontenabfrage => ResourceManager.GetString(nameof(CMD_Steuerkontenabfrage));

        public static string ViewConfig => ResourceManager.GetString(nameof(ViewConfig));

        public static string ViewConfig_Desc => ResourceManager.GetString(nameof(ViewConfig_Desc));

        public static string ViewConfigReset => ResourceManager.GetString(nameof(ViewConfigReset));

        public static string ViewConfigReset_Desc => ResourceManager.GetString(nameof(ViewConfigReset_Desc));

        public static string PropertyPageGeneral => ResourceManager.GetString(nameof(PropertyPageGeneral));

        private sealed class Captions : ResourceManager
        {
            private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
            {
                { "MSG_RemoveData", "Soll der ausgewählte Auftrag aus der Liste gelöscht werden?" },
                { "CMD_Settings", "Einstellungen" },
                { "CMD_Protocols", "Protokolle" },
                { "CMD_Preview", "Vorschau" },
                { "CMD_Protocol", "Protokoll" },
                { "CMD_EricServerAnswer", "Serverantwort" },
                { "CMD_FetchAssessments", "Bescheide abholen" },
                { "CMD_Steuerkontenabfrage", "Steuerkontenabfrage" },
                { "ViewConfig", "Ansicht konfigurieren" },
                { "ViewConfig_Desc", "Spalten und Anordnung der Liste einstellen" },
                { "ViewConfigReset", "Standardansicht" },
                { "ViewConfigReset_Desc", "Die Standardansicht der Liste wiederherstellen" },
                { "PropertyPageGeneral", "Allgemein" },
                { "Online", "Online" },
                { "Offline", "Offline" },
                { "Validating", "Prüfe Verbindung…" }
            };

            public override string GetString(string name)
            {
                return GetString(name, null);
            }

            /// <summary>
            /// Ignores the culture and looks the name up only in the fixed German table above; an
            /// unknown name gives null, as with System.Resources.ResourceManager, but a null name
            /// also gives null here, where ResourceManager throws ArgumentNullException.
            /// </summary>
            public override string GetString(string name, CultureInfo culture)
            {
                return name != null && Texts.TryGetValue(name, out string text) ? text : null;
            }
        }
    }
}
