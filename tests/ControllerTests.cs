using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Elrovia.Elster.Versendeliste.Anlagenhelper;
using Elrovia.Elster.Versendeliste.Controller.Helpers;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Elster.Versendeliste.Data.Fallarten;
using Xunit;

namespace Elrovia.Elster.Versendeliste.Tests
{
    /// <summary>
    /// The rules the controller jobs rest on, called directly: XSLT output, attachment routing, the
    /// disclosure checks and preview, the XML updates before preview and sending.
    /// </summary>
    public class ControllerRuleTests
    {
        /// <summary>
        /// A file of tests/Data (found beside this source file).
        /// </summary>
        internal static string Daten(string name, [CallerFilePath] string quelle = "")
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(quelle), "Data", name), Encoding.GetEncoding("ISO-8859-1"));
        }

        internal static Auftrag Job(Unterfallart fallart, string xml, Status status = Status.InArbeit)
        {
            return new Auftrag { Fallart = fallart, Status = status, Jahr = 2023, PersonId = 4711, DocumentId = 815, AuftragDetail = new AuftragDetail { ElsterXml = xml } };
        }

        private static string Transform(string xml, string titel = null)
        {
            var xsl = new XslCompiledTransform();
            string resource = new ResourceManager("Elrovia.Elster.Versendeliste.Properties.Resources", typeof(WorkItem).Assembly).GetString("DigitalerFinanzberichtPreviewXslt");
            xsl.Load(XmlReader.Create(new StringReader(resource)));
            var args = new XsltArgumentList();
            if (titel != null)
            {
                args.AddParam("titel", string.Empty, titel);
            }
            var html = new StringWriter();
            xsl.Transform(XmlReader.Create(new StringReader(xml)), args, html);
            return html.ToString();
        }

        [Fact]
        public void XsltRendersTheFinancialReportFactsWithUnitAndPeriod()
        {
            string html = Transform(Daten("DiFin.xml"));

            Assert.Contains("<h1>Digitaler Finanzbericht</h1>", html);
            Assert.Contains("<td>Muster Bau GmbH</td>", html);
            Assert.Contains("<td>Köln</td>", html);
            Assert.Matches(@"<td>bs\.ass</td>\s*<td class=""betrag"">224465\.62</td>\s*<td>EUR</td>\s*<td>2023-12-31</td>", html);
            Assert.Matches(@"<td>is\.netIncome</td>\s*<td class=""betrag"">41280\.35</td>\s*<td>EUR</td>\s*<td>2023-01-01 - 2023-12-31</td>", html);
            // 3 text facts and 9 amounts; contexts and units are no rows.
            Assert.Equal(12 + 1, html.Split(new[] { "<tr" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("5133081508159", html);

            // Any other XML: its elements as an indented tree, the title from the parameter.
            html = Transform(Daten("UStVA.xml"), "Offenlegung");
            Assert.Contains("<h1>Offenlegung</h1>", html);
            Assert.Matches(@"<td style=""padding-left: 10.5em"">Kz81</td>\s*<td>10000</td>", html);
        }

        [Fact]
        public void AttachmentHelpersAreChosenByCaseType()
        {
            string Helfer(Unterfallart fallart) => AnlagenHelper.GetAnlagenHelper(Job(fallart, null), null, null).GetType().Name;

            foreach (Unterfallart nachricht in Enum.GetValues(typeof(Unterfallart)).Cast<Unterfallart>().Where(f => (int)f >= 700 && (int)f <= 726))
            {
                Assert.Equal("AnlagenHelperENachrichten", Helfer(nachricht));
            }
            Assert.Equal("AnlagenHelperEBilanz", Helfer(Unterfallart.eingehend_Bescheid_EBilanz));
            Assert.Equal("AnlagenHelperDiFin", Helfer(Unterfallart.ausgehend_BilanzDiFin));
            Assert.Equal("AnlagenHelperOffenlegung", Helfer(Unterfallart.ausgehend_OffenlegungDifin));
            Assert.Equal("AnlagenHelperSteuern", Helfer(Unterfallart.Umsatzsteuervoranmeldung));
            Assert.Equal("AnlagenHelperSteuern", Helfer(Unterfallart.Einkommensteuererklärung));
        }

        [Fact]
        public void SenderAndAssessmentKeyAreWrittenIntoUnsentFilingsOnly()
        {
            string est = "<Elster><TransferHeader><DatenLieferant>alt</DatenLieferant></TransferHeader><Vorsatz><AbsName>Kanzlei Nord</AbsName><AbsStr>Kai 2</AbsStr>"
                + "<AbsPlz>20457</AbsPlz><AbsOrt>Hamburg</AbsOrt><Rueckuebermittlung><Bescheid>2</Bescheid></Rueckuebermittlung></Vorsatz></Elster>";
            Auftrag job = Job(Unterfallart.Einkommensteuererklärung, est);
            job.BescheidAngefordert = true;
            FallArtBase meta = FallArtBase.CreateMetaInformation(job.Fallart, est, 2023);
            var op = new Controller.Operator(new ElsterContext("Data Source=127.0.0.1,1;Initial Catalog=x"), 1, null, null, null);

            op.AktualisiereAbsenderadresse(job, meta);
            op.AktualisiereBescheidschlüssel(job, meta, Versandweg.Datenträgerübertragung, true);
            XElement xml = XElement.Parse(job.AuftragDetail.ElsterXml);
            Assert.Equal("Kanzlei Nord, Kai 2, 20457 Hamburg", xml.Element("TransferHeader").Element("DatenLieferant").Value);
            Assert.Equal("1", xml.Descendants("Bescheid").Single().Value);

            // A sent filing keeps what was sent; a filing without the key stays as it is.
            Auftrag sent = Job(Unterfallart.Einkommensteuererklärung, est, Status.Versendet);
            sent.GesendetAm = DateTime.Now;
            sent.BescheidAngefordert = true;
            op.AktualisiereAbsenderadresse(sent, meta);
            op.AktualisiereBescheidschlüssel(sent, meta, Versandweg.Datenträgerübertragung, true);
            Assert.Equal(est, sent.AuftragDetail.ElsterXml);
            Auftrag ustva = Job(Unterfallart.Umsatzsteuervoranmeldung, Daten("UStVA.xml"));
            op.AktualisiereBescheidschlüssel(ustva, FallArtBase.CreateMetaInformation(ustva.Fallart, ustva.AuftragDetail.ElsterXml, 2023), Versandweg.Datenträgerübertragung, false);
            Assert.Equal(Daten("UStVA.xml"), ustva.AuftragDetail.ElsterXml);
        }

        [Fact]
        public void OptionsDatenIniAndPostBookEntry()
        {
            Elrovia.Elster.Tests.TestHost.Fresh();
            Elrovia.Elster.Tests.TestHost.Sql("INSERT INTO ElsterSettings (EmployeeId, Name, Value) VALUES (7, 'DRAVABEX.Akte.Options.Elster.Postbucheintrag.50', '1')");
            Elrovia.Elster.Tests.TestHost.Sql("CREATE TABLE IF NOT EXISTS Postbuch (Id INT AUTO_INCREMENT PRIMARY KEY, PersonId INT NOT NULL, Eingang DATETIME(3) NOT NULL, FinanzamtNr INT NOT NULL, "
                + "Absender VARCHAR(255) NULL, Aktenzeichen VARCHAR(50) NULL, KanzleiId INT NOT NULL, MitarbeiterId INT NOT NULL, Jahr INT NOT NULL, Betreff VARCHAR(255) NULL, "
                + "MandantIstKanzlei TINYINT(1) NOT NULL, ErfasstVon INT NOT NULL, ErfasstAm DATETIME(3) NOT NULL)");
            File.WriteAllText(Path.Combine(Elrovia.Elster.Tests.TestHost.DataPath, "Daten.ini"), "[Elster]\nEricVersionCheckerIgnore=1\n");
            var settings = new ElroviaSettings();
            var optionen = new Data.AktenoptionenElster(settings, 7);
            var utilities = new Controller.Utilities(settings, optionen);

            Assert.True(optionen.SollPostbucheintragErzeugen(Unterfallart.Umsatzsteuervoranmeldung));
            Assert.False(optionen.SollPostbucheintragErzeugen(Unterfallart.Einkommensteuererklärung));
            Assert.True(utilities.DatenIni.EricVersionCheckerIgnore);
            utilities.ErzeugePostbucheintrag(null, 4711, new DateTime(2024, 5, 6, 7, 8, 9), 5133, null, "AZ 1", 1, 2, 2023, "Bescheid", false, 3);
            Assert.Equal("4711|2024-05-06 07:08:09|5133|AZ 1|2023|Bescheid|0|3", Elrovia.Elster.Tests.TestHost.Sql("SELECT CONCAT_WS('|', PersonId, DATE_FORMAT(Eingang, '%Y-%m-%d %H:%i:%s'), "
                + "FinanzamtNr, Absender, Aktenzeichen, Jahr, Betreff, MandantIstKanzlei, ErfasstVon) FROM Postbuch").Single());
        }

        [Fact]
        public void DisclosureDetailsAndPreviewInItsOwnFolder()
        {
            const string offenlegung = "<Offenlegung><Rechtsform>GmbH</Rechtsform><WpHG>true</WpHG><Bilanzeid>Nach bestem Wissen ...</Bilanzeid><Bilanzsumme>224465.62</Bilanzsumme></Offenlegung>";
            Auftrag job = Job(Unterfallart.Offenlegung, offenlegung);
            job.PersonId = 4712;
            string difin = Path.Combine(Elrovia.Elster.Tests.TestHost.DataPath, "Daten", "DiFin", "4712", "2023", "815", "content.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(difin));
            File.WriteAllText(difin, "<content/>");
            var preview = new OffenlegungPreview();
            bool wpHG = false, unvollständig = true;
            string eBilanz = "x", diFin = string.Empty, rechtsform = string.Empty;

            Assert.True(preview.CheckWPHandel(job));
            Assert.True(preview.CheckDirugProperties(job, ref wpHG, ref eBilanz, ref diFin, ref rechtsform, ref unvollständig));
            Assert.True(wpHG);
            Assert.Equal((string.Empty, difin, "GmbH", false), (eBilanz, diFin, rechtsform, unvollständig));

            string eBilanzAntwort = string.Empty, diFinAntwort = string.Empty;
            string seite = preview.CreatePreview(offenlegung, ref eBilanzAntwort, ref diFinAntwort);
            string seite2 = preview.CreatePreview("<Offenlegung", ref eBilanzAntwort, ref diFinAntwort);
            Assert.NotEqual(Path.GetDirectoryName(seite), Path.GetDirectoryName(seite2));
            Assert.Contains("<h1>Offenlegung</h1>", File.ReadAllText(seite));
            Assert.Contains("224465.62", File.ReadAllText(seite));
            // Not well-formed: no page, the reply of the DiFin route beside it.
            Assert.False(File.Exists(seite2));
            Assert.Equal((string.Empty, Path.GetDirectoryName(seite2)), (eBilanzAntwort, Path.GetDirectoryName(diFinAntwort)));
            Assert.StartsWith("<Rueckgabe>", File.ReadAllText(diFinAntwort, Encoding.UTF7));
            Directory.Delete(Path.GetDirectoryName(seite), true);
            Directory.Delete(Path.GetDirectoryName(seite2), true);
            File.Delete(difin);
        }
    }
}
