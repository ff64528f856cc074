using System.Collections.Generic;

namespace Elrovia.Elster.Versendeliste.Constants {
    /// <summary>
    /// Commands für die Konfiguration
    /// </summary>
    class CommandNames {
        /// <summary>
        /// Command-Name für Anzeige des Dialogs zur Prüfung der ERiC-Installation
        /// </summary>
        public const string COMMAND_ERICINFO = "Elster.List.ERiCInfo";
        /// <summary>
        /// Command-Name für die Erstellung des Supportfalls
        /// </summary>
        public const string COMMAND_SUPPORTFALLERZEUGEN = "Elster.List.SupportfallErzeugen";
        /// <summary>
        /// Command-Name für die Ansicht Support-Zip
        /// </summary>
        public const string COMMAND_SUPPORT = "Elster.List.Support";
        /// <summary>
        /// Command-Name für die Ansicht Vorschau
        /// </summary>
        public const string COMMAND_PREVIEW = "Elster.List.Preview"; 
        /// <summary>
        /// Command-Name für die Ansicht Alle Auswählen
        /// </summary>
        public const string COMMAND_SELECTALL = "Elster.List.SelectAll";
        /// <summary>
        /// Command-Name für die Ansicht Protokoll
        /// </summary>
        public const string COMMAND_PROTOCOL = "Elster.List.Protocol";
        /// <summary>
        /// Command-Name für die Ansicht Serverantwort
        /// </summary>
        public const string COMMAND_SERVERANSWER = "Elster.List.ServerAnswer";
        /// <summary>
        /// Command-Name für die Ansicht Nachrichtenkopf/Fehlerausgabe Eric
        /// </summary>
        public const string COMMAND_HISTORY = "Elster.List.History";
        /// <summary>
        /// Command-Name für die Ansicht Einstellungen
        /// </summary>
        public const string COMMAND_SETTINGS = "Elster.List.Einstellungen";
        /// <summary>
        /// Command-Name für die Ansicht Eric-Log
        /// </summary>
        public const string COMMAND_ERICLOG = "Elster.List.EricLog";
        /// <summary>
        /// Command-Name für die Ansicht Eric-Rückantwort
        /// </summary>
        public const string CommandEricrueckantwort = "Elster.List.EricRueckantwort";
        /// <summary>
        /// Command-Name für Anzeige ELSTER-Infomation gemäß DSGVO
        /// </summary>
        public const string CommandElsterDsgvo = "Elster.List.Elsterinformationsschreiben";
        /// <summary>
        /// Command-Name für die Ansicht Xml anzeigen
        /// </summary>
        public const string COMMAND_XMLNANZEIGEN = "Elster.List.XmlAnzeigen";
        /// <summary>
        /// Command-Name für die Ansicht MeldungsIdsAnzeigen
        /// </summary>
        public const string COMMAND_MELDUNGSIDSANZEIGEN = "Elster.List.MeldungsIdsAnzeigen";
        /// <summary>
        /// Command-Name für den Import alter Elster-Dateien
        /// </summary>
        public const string COMMAND_IMPORTOLDELSTERFILE = "Elster.List.ImportOldElsterFile";
        /// <summary>
        /// Command-Name für die Abfrage von Bescheiden
        /// </summary>
        public const string COMMAND_BESCHEIDABFRAGE = "Elster.List.FetchAssessments";
        /// <summary>
        /// Command-Name für die Abfrage von eNachrichten
        /// </summary>
        public const string COMMAND_FETCHNOTIFICATIONS = "Elster.List.FetchNotifications";
        /// <summary>
        /// Command-Name für Separator des Kontomenüs.
        /// </summary>
        public const string COMMAND_STEUERKONTENABFRAGE_SEPARATOR = "Elster.List.Steuerkontenabfrage_Separator";
        /// <summary>
        /// Command-Name für die Abfrage von Kontostand.
        /// </summary>
        public const string COMMAND_STEUERKONTENABFRAGE = "Elster.List.Steuerkontenabfrage";
        /// <summary>
        /// Command-Name für die Ansicht Protokollverzeichnis
        /// </summary>
        public const string COMMAND_PROTOCOLS = "Elster.List.Protocols";
        /// <summary>
        /// Command-Name für die Ansicht Sonstige Protokollverzeichnis
        /// </summary>
        public const string COMMAND_PROTOCOLSSONSTIGE = "Elster.List.ProtocolsSonstige";

        /// <summary>
        /// Command-Name für die Ansicht Ansichtskonfiguration
        /// </summary>
        public const string VIEWCONFIG = "Ansichtskonfiguration";
        /// <summary>
        /// Command-Name für die Ansicht Ansichtskonfiguration zurücksetzen
        /// </summary>
        public const string VIEWCONFIGRESET = "Standardansicht";
        /// <summary>
        /// Command-Name für die Ansicht Bescheide (bzw. Rechtsbehelf) anzeigen
        /// </summary>
        public const string COMMAND_BESCHEIDE_ANZEIGEN = "Elster.List.BescheideAnzeigen";

        #region Strings für Versand

        /// <summary>
        /// Konstante mit einen Nachricht-Arkrichtung-Archiv-Namen.
        /// </summary>
        public const string CommandAnArchivSenden = "AnArchivSenden";
        /// <summary>
        /// Konstante für Archivsendung mit Pre-Dokumentenindizierung in Docuware.
        /// </summary>
        public const string CommandAnArchivSendenMitIndex = "AnArchivSendenMitIndex";
        /// <summary>
        /// Konstante mit einen Nachricht-Arkrichtung-Briefkorb-Namen.
        /// </summary>
        public const string CommandAnArchivSendenBriefkorb = "AnArchivSendenBriefkorb";
        /// <summary>
        /// Konstante für den Versand an OneClick-Dokumente.
        /// </summary>
        public const string CommandAnOneClickDokumenteSenden = "AnOneClickDokumenteSenden";
        /// <summary>
        /// Konstante für den Versand als OneClick-Kommunikation.
        /// </summary>
        public const string CommandAlsOneClickCommunikationVersenden = "AlsOneClickCommunikationVersenden";
        /// <summary>
        /// Konstante für OneClick.
        /// </summary>
        public const string CommandOneClick = "OneClick";

        /// <summary>
        /// Konstante für die Anzeige der Anlagen.
        /// </summary>
        public const string CommandAnlagenAnzeigen = "AnlagenAnzeigen";
        #endregion
    }
}
