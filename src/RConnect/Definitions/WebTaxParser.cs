/*
 * Reads the header and payload of an Elster tax XML message into typed properties. Parse, called
 * by the element constructor or directly, finds each value by local name only, so namespaces are
 * ignored and the first match anywhere below the element wins. Numeric values are kept as text and
 * parsed when read. The Elster payload is written out again as indented UTF-8 bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Basis.Tools;

namespace RConnect.Definitions
{
    public class WebTaxParser
    {
        private string _unterFallart;
        private string _year;
        private string _Testmerker;

        public WebTaxParser()
        {       
        }

        public WebTaxParser(XElement element)
        {
            Parse(element);
        }

        /// <summary>
        /// True only when the Testmerker text equals this fixed value exactly; a missing Testmerker
        /// gives false.
        /// </summary>
        public bool IsTestfall => _Testmerker != null && _Testmerker.Equals("700000004");

        public int Unterfallart
        {
            get
            {
                int unterfallart;
                // Missing or non-numeric text gives 0. For example, "12" returns 12, while null or
                // "12a" returns 0.
                if (!int.TryParse(_unterFallart, out unterfallart))
                    return 0;
                return unterfallart;
            }
        }

        public int Year
        {
            get
            {
                int year;
                if (!int.TryParse(_year, out year))
                    return 0;
                return year;
            }
        }

        public byte[] ElsterXml { get; private set; }
        public string Verfahren { get; private set; }
        public string Datenart { get; private set; }
        public string Datenlieferant { get; private set; }

        /// <summary>
        /// Expects a NutzdatenHeader element and a Datensatz element that contains an Elster
        /// element below the given element. A null element throws ArgumentNullException.
        /// </summary>
        public void Parse(XElement element)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            Verfahren = element.Descendants().Where(el => el.Name.LocalName == "Verfahren").FirstOrDefault()?.Value;
            Datenart = element.Descendants().Where(el => el.Name.LocalName == "DatenArt").FirstOrDefault()?.Value;
            Datenlieferant = element.Descendants().Where(el => el.Name.LocalName == "DatenLieferant").FirstOrDefault()?.Value;
            _unterFallart = element.Descendants().Where(el => el.Name.LocalName == "Unterfallart").FirstOrDefault()?.Value;            
            _year = element.Descendants().Where(el => el.Name.LocalName == "Zeitraum").FirstOrDefault()?.Value;
            Steuernummer = element.Descendants().Where(el => el.Name.LocalName == "StNr").FirstOrDefault()?.Value;
            Aktenzeichen = element.Descendants().Where(el => el.Name.LocalName == "Aktenzeichen").FirstOrDefault()?.Value;
            // The fallbacks run in this order. An empty Aktenzeichen copies Steuernummer first,
            // and only afterwards does an empty Steuernummer take the tax office number. So with
            // neither StNr nor Aktenzeichen present, Steuernummer becomes e.g. "9198" while
            // Aktenzeichen stays without a value.
            if (Aktenzeichen.HasValue() == false) { Aktenzeichen = Steuernummer; }
            int finanzamtsNummer;
            var finaNode= element.Descendants().Where(el => el.Name.LocalName == "NutzdatenHeader").FirstOrDefault();
            string finanzAmt = finaNode.Descendants().Where(el => el.Name.LocalName == "Empfaenger").FirstOrDefault()?.Value;
            // FinanzamtsNummer is assigned only on a successful parse. A non-numeric Empfaenger
            // therefore leaves 0 on a new instance, or the value from an earlier Parse call on a
            // reused one. In that case a missing StNr becomes "0".
            if (int.TryParse(finanzAmt, out finanzamtsNummer))
                FinanzamtsNummer = finanzamtsNummer;

            if (Steuernummer.HasValue() == false)
                Steuernummer = FinanzamtsNummer.ToString();

            var datensatz = element.Descendants().Where(el => el.Name.LocalName == "Datensatz").FirstOrDefault();
            var elster = datensatz.Descendants().Where(el => el.Name.LocalName == "Elster").FirstOrDefault();
            _Testmerker = element.Descendants().Where(el => el.Name.LocalName == "Testmerker").FirstOrDefault()?.Value;
            EricVersion = element.Descendants().Where(el => el.Name.LocalName == "EricVersion").FirstOrDefault()?.Value;

            var writerSettings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",                
                Encoding = new UTF8Encoding(false)
            };

            using (var ms = new MemoryStream())
            {
                // The writer is disposed before ToArray so its buffered output is flushed into the
                // stream. ToArray copies the whole stream regardless of Position.
                using (var writer = XmlWriter.Create(ms, writerSettings))
                {
                    elster.Save(writer);
                }
                ms.Position = 0;
                ElsterXml = ms.ToArray();
            }
        }

        public string Steuernummer { get; private set; }
        public string EricVersion { get; private set; }
        public int FinanzamtsNummer { get; private set; }
        public string Aktenzeichen { get; private set; }
    }
}
