using System.ComponentModel;

namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// State of a job (column ElsterAuftrag.Status). The eight described values are the states a
    /// row can hold (the colour keys of the status rule); every other name is an alias of one of them.
    /// </summary>
    public enum Status
    {
        /// <summary>No state; as a filter it means "all".</summary>
        [Description("Undefiniert")]
        Undefined = 0,

        [Description("Angelegt")]
        Angelegt = 1,

        [Description("Freigegeben")]
        Freigegeben = 2,

        [Description("Gesendet")]
        Gesendet = 3,

        [Description("Versendefehler")]
        Versendefehler = 4,

        [Description("Sendeabbruch")]
        Sendeabbruch = 5,

        [Description("Bescheid")]
        Bescheid = 6,

        [Description("Bescheid importieren")]
        BescheidImportieren = 7,

        [Description("Bescheiddruck")]
        Bescheiddruck = 8,

        // Created, not yet transmitted.
        InArbeit = Angelegt,
        NichtVersendet = Angelegt,
        NichtAngefordert = Angelegt,

        // Released and waiting in the portal queue.
        DatenübertragungWarteschlange = Freigegeben,
        PortalWartend = Freigegeben,
        PortalUebertragungWarten = Freigegeben,
        VerfahrenAbbrechenFehlerhaft = Freigegeben,

        // Transmitted successfully.
        Versendet = Gesendet,
        PortalVersendet = Gesendet,
        Fertig = Gesendet,
        AnnahmeDerNutzdatenBestaetigt = Gesendet,

        // Transmission failed; the job may be sent again.
        NichtGesendet = Versendefehler,
        Fehlerhaft = Versendefehler,
        NutzdatenAbgelehnt = Versendefehler,

        VerfahrenAbbrechen = Sendeabbruch,

        // Assessment notice received.
        EndgültigDurchgeführt = Bescheid,
        Empfangen = Bescheid,
        Bestaetigt = Bescheid,

        DokumenteEingecheckt = BescheidImportieren,

        Ausgabe = Bescheiddruck,
        Uebertragungsprotokollierung = Bescheiddruck
    }
}
