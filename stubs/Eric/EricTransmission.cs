// Stand-in for the tax authority's transmission library (ERiC) and its server: checks Elster XML and answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Elrovia;
using PdfViewer;

namespace Dorrinex.Business.Global.EricMtApiWrapper
{
    /// <summary>Answer of a transmission or print: on success ticket, replies and PDF; otherwise error code and text.</summary>
    public class EricErgebnis
    {
        public bool Erfolgreich => FehlerCode == 0;
        public int FehlerCode { get; internal set; }
        public string Fehlertext { get; internal set; }
        public string Transferticket { get; internal set; }
        public DateTime? Sendedatum { get; internal set; }
        public string ServerXml { get; internal set; }
        public string RueckgabeXml { get; internal set; }
        public byte[] Pdf { get; internal set; }
    }

    /// <summary>
    /// Accepts an Elster XML whose root is Elster with TransferHeader (Verfahren, DatenArt) and a
    /// DatenTeil with a Nutzdatenblock. Error codes: 1 not well-formed XML, 2 root not Elster,
    /// 3 TransferHeader incomplete, 4 no Nutzdatenblock. Each call is logged in ElsterLogPath\eric.log.
    /// </summary>
    public static class EricTransmission
    {
        private static readonly XNamespace Ns = "http://www.elster.de/elsterxml/schema/v11";

        /// <summary>Sends the data: a new transfer ticket, the server reply, the ERiC return and the transmission protocol PDF.</summary>
        public static EricErgebnis Send(string elsterXml, bool testfall)
        {
            EricErgebnis e = Pruefe(elsterXml, out XElement root);
            if (e.Erfolgreich)
            {
                e.Transferticket = "et" + Guid.NewGuid().ToString("N").Substring(0, 20);
                e.Sendedatum = DateTime.Now;
                var rc = new XElement(Ns + "RC", new XElement(Ns + "Rueckgabe", new XElement(Ns + "Code", 0), new XElement(Ns + "Text", "Daten wurden erfolgreich angenommen.")));
                e.ServerXml = new XElement(Ns + "Elster", new XElement(Ns + "TransferHeader", new XAttribute("version", 11),
                    new XElement(Ns + "Verfahren", Wert(root, "Verfahren")), new XElement(Ns + "DatenArt", Wert(root, "DatenArt")),
                    new XElement(Ns + "Vorgang", "send-Auth"), new XElement(Ns + "TransferTicket", e.Transferticket),
                    testfall ? new XElement(Ns + "Testmerker", "700000004") : null, rc)).ToString();
                e.RueckgabeXml = new XElement("EricBearbeiteVorgang", new XElement("Erfolg", new XElement("Ordnungsbegriff", Wert(root, "StNr"))),
                    new XElement("Transferticket", e.Transferticket)).ToString();
                e.Pdf = Drucke("Übertragungsprotokoll", root, new[]
                {
                    "Transferticket: " + e.Transferticket,
                    $"Sendedatum: {e.Sendedatum:dd.MM.yyyy HH:mm:ss}",
                    testfall ? "Testfall: keine Verarbeitung beim Finanzamt" : "Die Daten wurden übermittelt."
                });
            }
            Log(e.Erfolgreich ? $"INFO Versand {Wert(root, "Verfahren")}/{Wert(root, "DatenArt")} Transferticket {e.Transferticket}" : $"ERROR Versand {e.FehlerCode}: {e.Fehlertext}");
            return e;
        }

        /// <summary>The print preview of the data (not sent): marked "*** Vorschau ***", no send date.</summary>
        public static EricErgebnis Druckvorschau(string elsterXml)
        {
            EricErgebnis e = Pruefe(elsterXml, out XElement root);
            if (e.Erfolgreich)
            {
                e.Pdf = Drucke("Druckvorschau", root, new[] { "*** Vorschau ***", "Sendedatum:  keine Datenübermittlung" });
            }
            Log(e.Erfolgreich ? "INFO Druckvorschau " + Wert(root, "DatenArt") : $"ERROR Druckvorschau {e.FehlerCode}: {e.Fehlertext}");
            return e;
        }

        private static EricErgebnis Pruefe(string elsterXml, out XElement root)
        {
            root = null;
            try
            {
                root = XDocument.Parse(elsterXml ?? string.Empty).Root;
            }
            catch (XmlException ex)
            {
                return Fehler(1, "Die Daten sind kein wohlgeformtes XML: " + ex.Message);
            }
            if (root.Name.LocalName != "Elster")
            {
                return Fehler(2, $"Das Wurzelelement ist {root.Name.LocalName}, erwartet wird Elster.");
            }
            XElement header = root.Elements().FirstOrDefault(x => x.Name.LocalName == "TransferHeader");
            if (header == null || Wert(header, "Verfahren").Length == 0 || Wert(header, "DatenArt").Length == 0)
            {
                return Fehler(3, "Der TransferHeader fehlt oder nennt Verfahren und DatenArt nicht.");
            }
            if (!root.Elements().Where(x => x.Name.LocalName == "DatenTeil").Elements().Any(x => x.Name.LocalName == "Nutzdatenblock"))
            {
                return Fehler(4, "Der DatenTeil enthält keinen Nutzdatenblock.");
            }
            return new EricErgebnis();
        }

        private static EricErgebnis Fehler(int code, string text)
        {
            return new EricErgebnis { FehlerCode = code, Fehlertext = text, RueckgabeXml = new XElement("EricBearbeiteVorgang", new XElement("Fehler", new XElement("Code", code), new XElement("Text", text))).ToString() };
        }

        /// <summary>The first value of an element of that local name, or "".</summary>
        private static string Wert(XElement root, string name)
        {
            return root?.Descendants().FirstOrDefault(x => x.Name.LocalName == name)?.Value.Trim() ?? string.Empty;
        }

        /// <summary>PDF: the head lines, then each value of the Nutzdaten as "Name: value".</summary>
        private static byte[] Drucke(string titel, XElement root, IEnumerable<string> kopf)
        {
            var daten = root.Descendants().Where(x => x.Name.LocalName == "Nutzdaten").Descendants()
                .Where(x => !x.HasElements && x.Value.Trim().Length > 0).Select(x => x.Name.LocalName + ": " + x.Value.Trim());
            var zeilen = new List<string> { $"{Wert(root, "Verfahren")} {Wert(root, "DatenArt")}" };
            zeilen.AddRange(kopf);
            zeilen.Add(string.Empty);
            zeilen.AddRange(daten);
            return PdfTools.TextPdf(titel, zeilen);
        }

        private static void Log(string text)
        {
            string dir = new ElroviaSettings().ElsterLogPath;
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "eric.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
        }
    }
}
