using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Elrovia.Elster.Versendeliste.Data.DataContract;

namespace Elrovia.Elster.Versendeliste.Data.Fallarten
{
    /// <summary>
    /// Metadata of a case type read from its ELSTER XML. Elements are matched by local name, so
    /// namespaces do not matter.
    /// </summary>
    public abstract class FallArtBase
    {
        private readonly string _Absenderblock;
        private readonly string[] _Absenderfelder;

        /// <param name="absenderblock">Element holding the sender address.</param>
        /// <param name="absenderfelder">Its child elements: name, street, postcode, town.</param>
        protected FallArtBase(Unterfallart unterfallArt, string absenderblock, params string[] absenderfelder)
        {
            UnterfallArt = unterfallArt;
            _Absenderblock = absenderblock;
            _Absenderfelder = absenderfelder;
        }

        /// <summary>
        /// Returns (Anmeldungssteuern, e.g. turnover tax pre-registration) carry the sender in
        /// &lt;DatenLieferant&gt;; returns and declarations with a &lt;Vorsatz&gt; carry it there.
        /// </summary>
        public static FallArtBase CreateMetaInformation(Unterfallart fallart, string elsterXml, int jahr)
        {
            if (Elemente(elsterXml, "Anmeldungssteuern").Any())
            {
                return new AnmeldungssteuernFallArt(fallart);
            }

            return new ErklaerungFallArt(fallart);
        }

        public Unterfallart UnterfallArt { get; }

        /// <summary>
        /// Whether the filing shows commercial use; a trade tax return always does.
        /// </summary>
        public virtual bool IstGewerblicheNutzung(string elsterXml)
        {
            return UnterfallArt == Unterfallart.Gewerbesteuererklärung
                || UnterfallArt == Unterfallart.Gewerbesteuererklärungsinfo;
        }

        public string GetAbsName(string elsterXml)
        {
            return LeseAbsender(elsterXml, 0);
        }

        public string GetAbsStr(string elsterXml)
        {
            return LeseAbsender(elsterXml, 1);
        }

        public string GetAbsPlz(string elsterXml)
        {
            return LeseAbsender(elsterXml, 2);
        }

        public string GetAbsOrt(string elsterXml)
        {
            return LeseAbsender(elsterXml, 3);
        }

        /// <summary>
        /// The XML with the fields of its first sender block set to name, street, postcode and
        /// town (missing fields are added); unchanged when it has no sender block.
        /// </summary>
        internal string SetzeAbsender(string elsterXml, params string[] werte)
        {
            XDocument dokument = XDocument.Parse(elsterXml, LoadOptions.PreserveWhitespace);
            XElement block = dokument.Descendants().FirstOrDefault(e => e.Name.LocalName == _Absenderblock && e.HasElements);
            if (block == null)
            {
                return elsterXml;
            }

            for (int i = 0; i < _Absenderfelder.Length; i++)
            {
                XElement feld = block.Elements().FirstOrDefault(e => e.Name.LocalName == _Absenderfelder[i]);
                if (feld == null)
                {
                    block.Add(feld = new XElement(block.Name.Namespace + _Absenderfelder[i]));
                }

                feld.Value = werte[i] ?? string.Empty;
            }

            return dokument.Declaration + dokument.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The elements of that local name; none when the XML is empty or not well-formed.
        /// </summary>
        protected static IEnumerable<XElement> Elemente(string elsterXml, string localName)
        {
            if (string.IsNullOrWhiteSpace(elsterXml))
            {
                return Enumerable.Empty<XElement>();
            }

            try
            {
                return XDocument.Parse(elsterXml).Descendants().Where(e => e.Name.LocalName == localName).ToList();
            }
            catch (XmlException)
            {
                return Enumerable.Empty<XElement>();
            }
        }

        /// <summary>
        /// The field of the first sender block that has child elements (the transfer header has a
        /// plain-text DatenLieferant); empty when missing.
        /// </summary>
        private string LeseAbsender(string elsterXml, int feld)
        {
            XElement block = Elemente(elsterXml, _Absenderblock).FirstOrDefault(e => e.HasElements);
            XElement wert = block?.Elements().FirstOrDefault(e => e.Name.LocalName == _Absenderfelder[feld]);
            return wert?.Value.Trim() ?? string.Empty;
        }
    }
}
