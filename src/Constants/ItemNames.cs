namespace Elrovia.Elster.Versendeliste.Constants {
    /// <summary>
    /// Namen der Einstellungen für die Listendeduction
    /// </summary>
    internal class ItemNames  {

        /// <summary>
        /// Name der Einstellung für den Operator an
        /// </summary>
        public const string OPERATOR = "Operator";

    }
}
