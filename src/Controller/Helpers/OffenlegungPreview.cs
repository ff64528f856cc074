using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Kernel;

namespace Elrovia.Elster.Versendeliste.Controller.Helpers
{
    /// <summary>
    /// Checks and preview of a disclosure (Offenlegung) before it is shown or sent. The disclosure
    /// XML names the legal form (&lt;Rechtsform&gt;), whether the company falls under the securities
    /// trading act (&lt;WpHG&gt; true/1) and, for such companies, the responsibility statement of
    /// its legal representatives (&lt;Bilanzeid&gt;). The annual accounts it is made from are the
    /// record's E-Bilanz or DiFin data (DataPath\Daten\EBilanz|DiFin\PersonId\Jahr\DocumentId\content.xml).
    /// </summary>
    public class OffenlegungPreview
    {
        /// <summary>
        /// A company under the securities trading act (by case type or &lt;WpHG&gt;) must disclose
        /// the responsibility statement (§ 114 WpHG, § 264 Abs. 2 Satz 3 HGB); false with a message
        /// when it is missing.
        /// </summary>
        public bool CheckWPHandel(Auftrag auftrag)
        {
            if (!IstWpHandel(auftrag) || Wert(auftrag, "Bilanzeid") != string.Empty)
            {
                return true;
            }

            MessageBox.Show("Das Unternehmen unterliegt dem Wertpapierhandelsgesetz (WpHG). Die Offenlegung muss die Versicherung der gesetzlichen Vertreter (Bilanzeid) enthalten.", "Offenlegung", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            return false;
        }

        /// <summary>
        /// Reads the disclosure details of the record: the securities trading flag, the E-Bilanz
        /// and DiFin data files (empty when missing) and the legal form. When the legal form or
        /// both data files are missing, the details are incomplete: a message names what is
        /// missing and the result is false.
        /// </summary>
        public bool CheckDirugProperties(Auftrag auftrag, ref bool wpHandelsgesetz, ref string eBilanzPfad, ref string diFinPfad, ref string rechtsform, ref bool angabenUnvollstaendig)
        {
            wpHandelsgesetz = IstWpHandel(auftrag);
            eBilanzPfad = Datei(auftrag, "EBilanz");
            diFinPfad = Datei(auftrag, "DiFin");
            rechtsform = Wert(auftrag, "Rechtsform");

            string fehlt = (rechtsform == string.Empty ? "\n- die Rechtsform" : string.Empty)
                + (eBilanzPfad == string.Empty && diFinPfad == string.Empty ? "\n- die Daten der E-Bilanz oder des Digitalen Finanzberichts" : string.Empty);
            angabenUnvollstaendig = fehlt != string.Empty;
            if (angabenUnvollstaendig)
            {
                MessageBox.Show("Für die Offenlegung fehlen:" + fehlt, "Offenlegung", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            return !angabenUnvollstaendig;
        }

        /// <summary>
        /// Renders the disclosure XML as an HTML page in a new temporary folder of its own and
        /// returns the page's path. The caller calls it only after CheckDirugProperties found the
        /// legal form in that XML, so it is well-formed; the refs stay as they are.
        /// </summary>
        public string CreatePreview(string elsterXml, ref string eBilanzPreview, ref string diFinPreview)
        {
            string ordner = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Offenlegung_" + Guid.NewGuid().ToString("N"))).FullName;
            string seite = Path.Combine(ordner, "Vorschau.html");
            var xsl = new XslCompiledTransform();
            using (var reader = XmlReader.Create(new StringReader(Properties.Resources.DigitalerFinanzberichtPreviewXslt)))
            {
                xsl.Load(reader);
            }

            var argumente = new XsltArgumentList();
            argumente.AddParam("titel", string.Empty, "Offenlegung");
            using (var ziel = File.Create(seite))
            {
                xsl.Transform(XDocument.Parse(elsterXml).CreateReader(), argumente, ziel);
            }

            return seite;
        }

        private static bool IstWpHandel(Auftrag auftrag)
        {
            string wpHG = Wert(auftrag, "WpHG");
            return (int)auftrag.Fallart == (int)AdditionalFallart.WertpapierhandelsUnternehmen || wpHG == "1" || wpHG.ToLowerInvariant() == "true";
        }

        /// <summary>
        /// The content.xml of the record's E-Bilanz or DiFin data, or empty when it does not exist.
        /// </summary>
        private static string Datei(Auftrag auftrag, string art)
        {
            string pfad = Path.Combine(new ElroviaSettings().DataPath(), "Daten", art, auftrag.PersonId.ToString(), auftrag.Jahr.ToString(), auftrag.DocumentId.ToString(), "content.xml");
            return File.Exists(pfad) ? pfad : string.Empty;
        }

        /// <summary>
        /// The trimmed text of the first element of that local name in the disclosure XML; empty
        /// when missing or when the XML is not well-formed.
        /// </summary>
        private static string Wert(Auftrag auftrag, string name)
        {
            try
            {
                return XDocument.Parse(auftrag.AuftragDetail?.ElsterXml ?? string.Empty).Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim() ?? string.Empty;
            }
            catch (XmlException)
            {
                return string.Empty;
            }
        }
    }
}
