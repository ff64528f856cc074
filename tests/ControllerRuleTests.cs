/*
 * Calls controller rules directly, without the host. The preview XSLT is loaded from the
 * assembly's resources and run over a sample report, and the attachment helper factory is asked
 * which helper it returns for each case type. The Operator's XML updates are run on jobs held only
 * in memory, and the disclosure preview's checks and output folders are examined. Daten reads
 * sample files from the Data folder beside this source file. Job builds an in-memory Auftrag whose
 * year, person and document id decide where the disclosure check looks for its file.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Elrovia.Elster.Versendeliste;
using Elrovia.Elster.Versendeliste.Anlagenhelper;
using Elrovia.Elster.Versendeliste.Controller;
using Elrovia.Elster.Versendeliste.Controller.Helpers;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Elster.Versendeliste.Data.Fallarten;
using Xunit;

namespace Elrovia.Elster.Tests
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
            // CallerFilePath is filled in at compile time with this source file's path, so the
            // Data folder is found from the source tree, not the working directory. The files are
            // read as ISO-8859-1, so each byte becomes one character, as "Köln" needs.
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(quelle), "Data", name), Encoding.GetEncoding("ISO-8859-1"));
        }

        internal static Auftrag Job(Unterfallart fallart, string xml, Status status = Status.InArbeit)
        {
            // The fixed year 2023, person 4711 and document 815 feed path building. With PersonId
            // changed to 4712, the disclosure check finds its DiFin file under 4712/2023/815.
            return new Auftrag { Fallart = fallart, Status = status, Jahr = 2023, PersonId = 4711, DocumentId = 815, AuftragDetail = new AuftragDetail { ElsterXml = xml } };
        }

        private static string Transform(string xml)
        {
            var xsl = new XslCompiledTransform();
            // The stylesheet text is a string resource named DigitalerFinanzberichtPreviewXslt.
            // The base name has to match the resource set embedded in the assembly that holds
            // WorkItem.
            string resource = new ResourceManager("Elrovia.Elster.Versendeliste.Properties.Resources", typeof(WorkItem).Assembly).GetString("DigitalerFinanzberichtPreviewXslt");
            xsl.Load(XmlReader.Create(new StringReader(resource)));
            var html = new StringWriter();
            // No XSLT arguments are passed (null), and all HTML output collects in the
            // StringWriter that is returned as one string.
            xsl.Transform(XmlReader.Create(new StringReader(xml)), null, html);
            return html.ToString();
        }

        [Fact]
        public void XsltRendersTheFinancialReportFactsWithUnitAndPeriod()
        {
            string html = Transform(Daten("DiFin.xml"));

            Assert.Contains("<h1>Digitaler Finanzbericht</h1>", html);
            Assert.Contains("<td>Muster Bau GmbH</td>", html);
            Assert.Contains("<td>Köln</td>", html);
            // \s* between the cells accepts any whitespace the output puts between td elements. A
            // balance sheet amount carries one date, while the net income row carries a start and
            // an end date joined by " - ".
            Assert.Matches(@"<td>bs\.ass</td>\s*<td class=""betrag"">224465\.62</td>\s*<td>EUR</td>\s*<td>2023-12-31</td>", html);
            Assert.Matches(@"<td>is\.netIncome</td>\s*<td class=""betrag"">41280\.35</td>\s*<td>EUR</td>\s*<td>2023-01-01 - 2023-12-31</td>", html);
            // 3 text facts and 9 amounts; contexts and units are no rows.
            Assert.Equal(12 + 1, html.Split(new[] { "<tr" }, StringSplitOptions.None).Length - 1);
            // This value from the sample must not reach the HTML.
            Assert.DoesNotContain("5133081508159", html);
        }

        [Fact]
        public void AttachmentHelpersAreChosenByCaseType()
        {
            // The job has no XML and the other two factory arguments are null. Only the type name
            // of the returned helper is compared, so no helper does any work here.
            string Helfer(Unterfallart fallart) => AnlagenHelper.GetAnlagenHelper(Job(fallart, null), null, null).GetType().Name;

            // Only values defined in the enum are taken, so gaps between 700 and 726 are skipped.
            // Every defined value in that range, both ends included, must map to the message
            // helper.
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
            // The Vorsatz carries a sender address and a Bescheid key of 2 under
            // Rueckuebermittlung, the element the key update rewrites.
            string est = "<Elster><TransferHeader><DatenLieferant>alt</DatenLieferant></TransferHeader><Vorsatz><AbsName>Kanzlei Nord</AbsName><AbsStr>Kai 2</AbsStr>"
                + "<AbsPlz>20457</AbsPlz><AbsOrt>Hamburg</AbsOrt><Rueckuebermittlung><Bescheid>2</Bescheid></Rueckuebermittlung></Vorsatz></Elster>";
            Auftrag job = Job(Unterfallart.Einkommensteuererklärung, est);
            job.BescheidAngefordert = true;
            FallArtBase meta = FallArtBase.CreateMetaInformation(job.Fallart, est, 2023);
            // The context only feeds the Operator's constructor; every assertion reads the job's
            // XML string, not the database.
            using (var context = new ElsterContext("Data Source=127.0.0.1,1;Initial Catalog=x"))
            {
                var op = new Operator(context, 1, null, null, null);
                // With BescheidAngefordert set and the data carrier route, the unsent filing's key
                // of 2 becomes 1.
                op.AktualisiereBescheidschlüssel(job, meta, Versandweg.Datenträgerübertragung, true);
                Assert.Equal("1", XElement.Parse(job.AuftragDetail.ElsterXml).Descendants("Bescheid").Single().Value);

                // A sent filing keeps what was sent; a filing without the key stays as it is.
                Auftrag sent = Job(Unterfallart.Einkommensteuererklärung, est, Status.Versendet);
                // Status Versendet together with a send time marks the job as sent. Both updates
                // must then leave the XML string identical to est.
                sent.GesendetAm = DateTime.Now;
                sent.BescheidAngefordert = true;
                op.AktualisiereAbsenderadresse(sent, meta);
                op.AktualisiereBescheidschlüssel(sent, meta, Versandweg.Datenträgerübertragung, true);
                Assert.Equal(est, sent.AuftragDetail.ElsterXml);
                Auftrag ustva = Job(Unterfallart.Umsatzsteuervoranmeldung, Daten("UStVA.xml"));
                // The UStVA sample carries no Bescheid key. Passing false and comparing with a
                // second read of the file shows that the XML comes back unchanged.
                op.AktualisiereBescheidschlüssel(ustva, FallArtBase.CreateMetaInformation(ustva.Fallart, ustva.AuftragDetail.ElsterXml, 2023), Versandweg.Datenträgerübertragung, false);
                Assert.Equal(Daten("UStVA.xml"), ustva.AuftragDetail.ElsterXml);
            }
        }

        [Fact]
        public void DisclosureDetailsAndPreviewInItsOwnFolder()
        {
            const string offenlegung = "<Offenlegung><Rechtsform>GmbH</Rechtsform><WpHG>true</WpHG><Bilanzeid>Nach bestem Wissen ...</Bilanzeid><Bilanzsumme>224465.62</Bilanzsumme></Offenlegung>";
            Auftrag job = Job(Unterfallart.Offenlegung, offenlegung);
            job.PersonId = 4712;
            // The file is made where the check looks:
            // TestHost.DataPath/Daten/DiFin/person/year/document/content.xml, here 4712/2023/815
            // taken from the job.
            string difin = Path.Combine(TestHost.DataPath, "Daten", "DiFin", "4712", "2023", "815", "content.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(difin));
            File.WriteAllText(difin, "<content/>");
            var preview = new OffenlegungPreview();
            // The starting values are the opposite of the expected results (false, true, "x"), so
            // each assertion proves that the check wrote its ref argument.
            bool wpHG = false, unvollständig = true;
            string eBilanz = "x", diFin = string.Empty, rechtsform = string.Empty;

            Assert.True(preview.CheckWPHandel(job));
            Assert.True(preview.CheckDirugProperties(job, ref wpHG, ref eBilanz, ref diFin, ref rechtsform, ref unvollständig));
            Assert.True(wpHG);
            // eBilanz is reset from "x" to empty, and diFin receives the path made above. The
            // legal form is taken from Rechtsform, and unvollständig turns false, so the data
            // counts as complete.
            Assert.Equal((string.Empty, difin, "GmbH", false), (eBilanz, diFin, rechtsform, unvollständig));

            string eBilanzAntwort = string.Empty, diFinAntwort = string.Empty;
            string seite = preview.CreatePreview(offenlegung, ref eBilanzAntwort, ref diFinAntwort);
            // The same XML rendered twice lands in two different directories, so the second
            // preview does not replace the first one's file.
            string seite2 = preview.CreatePreview(offenlegung, ref eBilanzAntwort, ref diFinAntwort);
            Assert.NotEqual(Path.GetDirectoryName(seite), Path.GetDirectoryName(seite2));
            Assert.Contains("<h1>Offenlegung</h1>", File.ReadAllText(seite));
            Assert.Contains("224465.62", File.ReadAllText(seite));
            Assert.Equal((string.Empty, string.Empty), (eBilanzAntwort, diFinAntwort));
            // Both preview folders and the DiFin file are removed, so later runs start without
            // them.
            Directory.Delete(Path.GetDirectoryName(seite), true);
            Directory.Delete(Path.GetDirectoryName(seite2), true);
            File.Delete(difin);
        }
    }
}
