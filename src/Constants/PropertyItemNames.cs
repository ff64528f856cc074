namespace Elrovia.Elster.Versendeliste.Constants {
    /// <summary>
    /// Namen der Struktur für die Einstellungen der Eigenschaftenleiste
    /// </summary>
    internal class PropertyItemNames {
        /// <summary>
        /// Ctor.
        /// </summary>
        public PropertyItemNames() {

        }
        /// <summary>
        /// Bezeichnung des Status-Items.
        /// </summary>
        public static string STATUSPROPERTY = "Status";
        /// <summary>
        /// Bezeichnung des Steuerart-Items.
        /// </summary>
        public static string TYPEPROPERTY = "TaxType";
        /// <summary>
        /// Bezeichnung des ASPMandant-Items.
        /// </summary>
        public static string ISTASPMANDANT = "ASPMandant";
    }
}
