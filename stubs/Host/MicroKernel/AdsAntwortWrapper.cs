// Stand-in for the ERiC kernel's reader of one portal reply element and its status enum.
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace Elrovia.Elster.MicroKernel.Contract
{
    /// <summary>
    /// Reads the child elements of a reply, e.g. &lt;Elster&gt;&lt;ID&gt;guid (the message id)&lt;/ID&gt;
    /// &lt;Status&gt;Erfolg|Fehler|ZwischenBestaetigung&lt;/Status&gt;&lt;Zeitstempel&gt;, &lt;Sendedatum&gt;
    /// (xs:dateTime), &lt;Transferticket&gt;, &lt;Auftragsnummer&gt;, &lt;FehlerCode&gt; (int), &lt;Fehlertext&gt;&lt;/Elster&gt;.
    /// Missing elements give null (Zeitstempel: default DateTime; Status: Unbekannt).
    /// </summary>
    public class AdsAntwortWrapper
    {
        public AdsAntwortWrapper(XElement element)
        {
            MeldungsId = (Guid?)Child(element, "ID");
            Enum.TryParse((string)Child(element, "Status"), true, out NachrichtenStatus status);
            Status = status;
            Zeitstempel = (DateTime?)Child(element, "Zeitstempel") ?? new DateTime();
            Sendedatum = (DateTime?)Child(element, "Sendedatum");
            Transferticket = (string)Child(element, "Transferticket");
            Auftragsnummer = (string)Child(element, "Auftragsnummer");
            FehlerCode = (int?)Child(element, "FehlerCode");
            Fehlertext = (string)Child(element, "Fehlertext");
        }

        public Guid? MeldungsId { get; }

        public NachrichtenStatus Status { get; }

        public DateTime Zeitstempel { get; }

        public DateTime? Sendedatum { get; }

        public string Transferticket { get; }

        public string Auftragsnummer { get; }

        public int? FehlerCode { get; }

        public string Fehlertext { get; }

        private static XElement Child(XElement element, string name)
        {
            return element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }
    }

    public enum NachrichtenStatus
    {
        [Description("Unbekannt")]
        Unbekannt,
        [Description("Erfolgreich übermittelt")]
        Erfolg,
        [Description("Fehler")]
        Fehler,
        [Description("Zwischenbestätigung")]
        ZwischenBestaetigung
    }
}
