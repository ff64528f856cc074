/*
 * Tests the job commands of the list against a running TestHost. Each test builds jobs with J and
 * hands them to Fresh, queues handlers with Answer for the forms the commands show, and starts the
 * host. It then selects rows and runs a command or a double-click. Afterwards it checks the open
 * views, the recorded Dialogs texts and the jobs reloaded with Load after the host is disposed.
 * Pdf and Text make a round trip: Pdf writes a minimal PDF for the program to store and show, and
 * Text reads the text back out of any shown PDF with the external pdftotext tool, which must be on
 * the path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DRAVABEX.Applications.Global.Base;
using Elrovia.Elster.Versendeliste;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Xunit;
using static Elrovia.Elster.Tests.TestHost;
using View = Elrovia.Elster.Versendeliste.ProtocolView.ProtocolView;

namespace Elrovia.Elster.Tests
{
    /// <summary>
    /// The jobs of the send dialog, settings, previews, protocols, viewers and attachments, started as
    /// the program starts.
    /// </summary>
    public class ControllerJobTests
    {
        /// <summary>
        /// Default ElsterXml of every job that J makes without its own XML; the tests expect its
        /// printouts and XML to contain Kz81 with 10000.
        /// </summary>
        private static readonly string UStVA = ControllerRuleTests.Daten("UStVA.xml");

        /// <summary>
        /// A one-page PDF with the text, plain ASCII (survives the list's string storage).
        /// </summary>
        internal static string Pdf(string text)
        {
            // The content stream places the string at 72,720 in font F1 at 18 points; the text
            // goes between the parentheses as it is.
            string inhalt = $"BT /F1 18 Tf 72 720 Td ({text}) Tj ET";
            // Objects 1 to 5 in order: catalog, page tree, an A4 page (595 by 842 points) that
            // points to font 4 and contents 5, the Helvetica font, and the content stream, whose
            // Length is the character count and equals the byte count only for ASCII.
            string[] objekte = { "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>", $"<</Length {inhalt.Length}>>stream\n{inhalt}\nendstream" };
            var pdf = new StringBuilder("%PDF-1.4\n");
            // Cross-reference table for objects 0 to 5; entry 0 is the fixed free head of the list
            // with generation 65535.
            var xref = new StringBuilder($"xref\n0 {objekte.Length + 1}\n0000000000 65535 f \n");
            for (int i = 0; i < objekte.Length; i++)
            {
                // The entry is written before its object is appended, so it holds that object's
                // start offset; object 1 starts at 9, right after the nine-character header.
                // StringBuilder lengths count characters, which match byte offsets only while all
                // text is ASCII.
                xref.Append($"{pdf.Length:D10} 00000 n \n");
                pdf.Append($"{i + 1} 0 obj\n{objekte[i]}\nendobj\n");
            }
            // The table follows the objects directly, so the final pdf.Length is the startxref
            // offset.
            return $"{pdf}{xref}trailer\n<</Size {objekte.Length + 1}/Root 1 0 R>>\nstartxref\n{pdf.Length}\n%%EOF";
        }

        internal static string Text(byte[] pdf)
        {
            string datei = Path.GetTempFileName();
            File.WriteAllBytes(datei, pdf);
            // The dash as output file makes pdftotext write to standard output, which is read as
            // UTF-8 so umlauts survive.
            var p = Process.Start(new ProcessStartInfo("pdftotext", $"\"{datei}\" -") { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8 });
            // Output is read to the end before WaitForExit, so a full output pipe cannot block the
            // child while the test waits for it.
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            File.Delete(datei);
            return text;
        }

        private static Auftrag J(Status status, string nummer, string xml = null, Unterfallart fallart = Unterfallart.Umsatzsteuervoranmeldung)
        {
            // nummer also becomes DocumentId, so it must parse as an int; the tests reuse these
            // numbers in data paths such as .../123/content.xml and Eigenschaften/125.xml, and as
            // the key of Functions.ElsterStatus.
            Auftrag job = Job(status, fallart, nummer);
            job.AuftragDetail.ElsterXml = xml ?? UStVA;
            job.DocumentId = int.Parse(nummer);
            return job;
        }

        /// <summary>
        /// Makes the job the only selected (and active) row and runs the command.
        /// </summary>
        private static void Run(TestHost h, Auftrag job, string command = null)
        {
            // Select replaces the selection with this one row; a null command means a
            // double-click, and otherwise Execute must report the command as handled, with the
            // command name as assertion message.
            var row = h.Row(job.Id);
            Ui(() => h.Session.Select(row));
            if (command == null)
            {
                Ui(() => h.Session.DoubleClick(row));
            }
            else
            {
                Assert.True(h.Execute(command), command);
            }
        }

        /// <summary>
        /// Texts of the PDFs in the protocol views opened since the last call (they are closed).
        /// </summary>
        private static List<string> Views()
        {
            // Forms are listed and closed on the UI thread, so the next call sees only views
            // opened later; each view's Model yields its PDFs, and their texts come back in form
            // order, then model order.
            List<View> views = Ui(() => Application.OpenForms.OfType<View>().ToList());
            Ui(() => views.ForEach(v => v.Close()));
            return views.SelectMany(v => v.Model).Select(Text).ToList();
        }

        private static string XmlOf(Form viewer)
        {
            // The viewer's type is not referenced here, so XmlData is read by reflection; a form
            // without that property throws.
            return (string)viewer.GetType().GetProperty("XmlData").GetValue(viewer);
        }

        private static Auftrag Load(int id)
        {
            using (var db = new ElsterContext(ConnectionString))
            {
                Auftrag job = db.Aufträge.Find(id);
                // Reads AuftragDetail while the context is still open, so a lazily loaded detail
                // is already fetched when the job is used after disposal.
                _ = job.AuftragDetail;
                return job;
            }
        }

        [Fact]
        public void SendsTheSendableSelectedJobs()
        {
            // Four cases: ok can be sent, bad has unfinished XML, sent is already Gesendet and
            // locked has sending blocked.
            Auftrag ok = J(Status.InArbeit, "41"), bad = J(Status.NichtGesendet, "42", "<Elster><TransferHeader>"),
                sent = J(Status.Gesendet, "43"), locked = J(Status.InArbeit, "44");
            locked.VersandGesperrt = true;
            Fresh(ok, bad, sent, locked);
            var listed = new List<string>();
            // The first answer records column 5 (the job number) of each row the send dialog
            // lists, then presses Senden; the second confirms the message that follows.
            Answer(f => { listed.AddRange(All(f).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.SubItems[5].Text)); Click("Senden")(f); }, Reply(DialogResult.OK));
            using (TestHost h = Start())
            {
                var rows = new[] { ok, bad, sent, locked }.Select(j => h.Row(j.Id)).ToArray();
                Ui(() => h.Session.Select(rows));
                Assert.True(h.Execute("Send"));
                // Only two jobs are offered: the Gesendet and the locked job are left out, while
                // the bad XML is only found on sending.
                Assert.Equal(new[] { "41", "42" }, listed);
                // The grid row is found by its Tag, the same row object h.Row returns; the grid
                // shows Gesendet for a job the database stores as Versendet.
                Assert.Equal("Gesendet", Ui(() => All(h.Grid).OfType<DataGridView>().First().Rows.Cast<DataGridViewRow>().Single(r => r.Tag == h.Row(ok.Id)).Cells["Status"].Value));
                Assert.Contains(Dialogs, d => d.StartsWith("Elster-Versand: Nicht versendet") && d.Contains("kein wohlgeformtes XML"));
            }

            Auftrag gesendet = Load(ok.Id), abgelehnt = Load(bad.Id);
            // A successful send sets Versendet, employee 1, a recent send time and a Guid, and
            // leaves no error code.
            Assert.Equal((Status.Versendet, 1), (gesendet.Status, gesendet.MitarbeiterId));
            Assert.True(gesendet.GesendetAm > DateTime.Now.AddMinutes(-5) && gesendet.Guid.HasValue && gesendet.EricFehlercode == null);
            Assert.StartsWith("et", gesendet.Transferticket);
            Assert.Contains(gesendet.Transferticket, gesendet.AuftragDetail.ServerXml);
            Assert.Contains(gesendet.Transferticket, gesendet.AuftragDetail.RueckgabeXml);
            // ElsterStatus is keyed by DocumentId; the failed job gets no entry.
            Assert.Equal(2, Functions.ElsterStatus[41]);
            Assert.False(Functions.ElsterStatus.ContainsKey(42));
            // The rejected job keeps NichtGesendet and gets error code 1 but neither send time nor
            // ticket; its reply XML carries the code.
            Assert.Equal((Status.NichtGesendet, 1, null, null), (abgelehnt.Status, abgelehnt.EricFehlercode, abgelehnt.GesendetAm, abgelehnt.Transferticket));
            Assert.Contains("<Code>1</Code>", abgelehnt.AuftragDetail.RueckgabeXml);
            // Jobs that were not offered stay as they were.
            Assert.Equal(Status.Gesendet, Load(sent.Id).Status);
            Assert.Equal(Status.InArbeit, Load(locked.Id).Status);
            // PdfDaten is a string in the system code page: the protocol must come back intact.
            Assert.Contains("Übertragungsprotokoll", Text(Encoding.Default.GetBytes(gesendet.AuftragDetail.PdfDaten)));
        }

        [Fact]
        public void SettingsOfSentAndUnsentJobs()
        {
            Auftrag offen = J(Status.InArbeit, "51"), gesendet = J(Status.Gesendet, "52");
            // The sent job carries what its settings page must show: send time, Meldungs-Id and a
            // requested notice.
            gesendet.GesendetAm = new DateTime(2024, 2, 1, 10, 30, 0);
            gesendet.Guid = Guid.NewGuid();
            gesendet.BescheidAngefordert = true;
            Fresh(offen, gesendet);
            var svv = new Dictionary<string, string>();
            // The first answer edits the unsent job: it changes Name and Ort, ticks the single
            // check box and saves. The second copies the text of every named control on the sent
            // job's page and cancels.
            Answer(f =>
            {
                All(f).OfType<TextBox>().Single(t => t.Name == "Name").Text = "Kanzlei Süd";
                All(f).OfType<TextBox>().Single(t => t.Name == "Ort").Text = "München";
                All(f).OfType<CheckBox>().Single().Checked = true;
                Click("OK")(f);
            }, f =>
            {
                All(f).Where(c => c.Name != null).ToList().ForEach(c => svv[c.Name] = c.Text);
                Reply(DialogResult.Cancel)(f);
            });
            using (TestHost h = Start())
            {
                Run(h, offen, "Elster.List.Einstellungen");
                Run(h, gesendet, "Elster.List.Einstellungen");
            }

            Auftrag bearbeitet = Load(offen.Id);
            Assert.True(bearbeitet.BescheidAngefordert);
            // The first DatenLieferant with child elements holds the sender; its children are
            // joined in document order.
            var absender = System.Xml.Linq.XElement.Parse(bearbeitet.AuftragDetail.ElsterXml).Descendants().First(e => e.Name.LocalName == "DatenLieferant" && e.HasElements);
            // Only name and city changed; street and postcode keep their old values.
            Assert.Equal("Kanzlei Süd|Hauptstraße 1|50667|München", string.Join("|", absender.Elements().Select(e => e.Value)));
            // The sent job still shows the Köln sender, untouched by the edit to the other job;
            // carriage returns are dropped so the check holds for either line ending.
            Assert.Equal("Steuerkanzlei Beispiel\nHauptstraße 1\n50667 Köln", svv["rtbAddress"].Trim().Replace("\r", ""));
            // Meldungs-Id is the stored Guid, ja stands for the requested notice, and the employee
            // is shown by name.
            Assert.Equal((gesendet.Guid.ToString(), "ja", "Mitarbeiter 1"), (svv["txtMeldungsId"], svv["labelBescheidJaNein"], svv["labelMitarbeiter"]));
        }

        [Fact]
        public void PreviewsOfEveryKindAndTheirFallbacks()
        {
            // Three UStVA jobs in different states for the PDF preview, then one each for
            // Offenlegung and DiFin, and two with malformed XML, one of them with a reply XML to
            // fall back on.
            Auftrag offen = J(Status.InArbeit, "61"), wartend = J(Status.DatenübertragungWarteschlange, "62"), bescheid = J(Status.Bescheid, "63"),
                offenlegung = J(Status.InArbeit, "64", "<Offenlegung><Rechtsform>GmbH</Rechtsform><Bilanzsumme>224465.62</Bilanzsumme></Offenlegung>", Unterfallart.Offenlegung),
                difin = J(Status.InArbeit, "65", ControllerRuleTests.Daten("DiFin.xml"), Unterfallart.DigitalerFinanzbericht),
                antwort = J(Status.InArbeit, "66", "<Elster"), fehler = J(Status.InArbeit, "67", "<Elster");
            wartend.GesendetAm = new DateTime(2024, 3, 4, 5, 6, 7);
            antwort.AuftragDetail.RueckgabeXml = "<Rueckgabe><Text>abgelehnt</Text></Rueckgabe>";
            Fresh(offen, wartend, bescheid, offenlegung, difin, antwort, fehler);
            // Creates an EBilanz content.xml under folder 64, the number of the Offenlegung job.
            string ebilanz = Path.Combine(DataPath, "Daten", "EBilanz", "1", "2024", "64", "content.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(ebilanz));
            File.WriteAllText(ebilanz, "<content/>");
            var gezeigt = new List<string>();
            Action<Form> zeige = f => { gezeigt.Add(f.Name); Reply(DialogResult.OK)(f); };
            // The first two forms record their names, the third records the XML it shows, and the
            // fourth answers the error message.
            Answer(zeige, zeige, f => { gezeigt.Add(XmlOf(f)); Reply(DialogResult.OK)(f); }, Reply(DialogResult.OK));
            using (TestHost h = Start())
            {
                foreach (Auftrag job in new[] { offen, wartend, bescheid })
                {
                    Run(h, job, "Elster.List.Preview");
                }
                // The three preview PDFs, in the order they were run.
                List<string> pdf = Views();
                Assert.All(pdf, t => Assert.DoesNotContain("Vorschau", t));
                Assert.All(pdf, t => Assert.DoesNotContain("keine Datenübermittlung", t));
                Assert.Contains("Kz81: 10000", pdf[0]);
                Assert.Contains("Vor Datenübertragung", pdf[0]);
                // The queued job shows its send time as DateTime.ToString prints it in the current
                // culture.
                Assert.Contains("Freigegeben " + wartend.GesendetAm, pdf[1]);
                Assert.DoesNotContain("Freigegeben", pdf[2]);
                Assert.DoesNotContain("Vor Datenübertragung", pdf[2]);

                foreach (Auftrag job in new[] { offenlegung, difin, antwort, fehler })
                {
                    Run(h, job, "Elster.List.Preview");
                }
                // Offenlegung and DiFin open XmlViewer forms; the malformed job with a reply shows
                // that reply instead of a PDF.
                Assert.Equal(new[] { "XmlViewer", "XmlViewer", "<Rueckgabe><Text>abgelehnt</Text></Rueckgabe>" }, gezeigt);
                // Without a reply, the malformed job ends in an error message with code 1.
                Assert.Contains(Dialogs, d => d.StartsWith("Druckvorschau: Das Pdf konnte nicht erzeugt werden. Fehlercode:1, Die Daten sind kein wohlgeformtes XML"));
            }
        }

        [Fact]
        public void ProtocolsOfTheSelectedSentJobs()
        {
            // Two Fertig jobs, one of them without PDF, and a DokumenteEingecheckt job with PDF,
            // all selected together.
            Auftrag mit = J(Status.Fertig, "71"), ohne = J(Status.Fertig, "72"), zweites = J(Status.DokumenteEingecheckt, "73");
            mit.AuftragDetail.PdfDaten = Pdf("Protokoll 71");
            zweites.AuftragDetail.PdfDaten = Pdf("Protokoll 73");
            Fresh(mit, ohne, zweites);
            Answer(Reply(DialogResult.OK));
            using (TestHost h = Start())
            {
                var rows = new[] { mit, ohne, zweites }.Select(j => h.Row(j.Id)).ToArray();
                Ui(() => h.Session.Select(rows));
                Assert.True(h.Execute("Elster.List.Protocol"));
                View view = Ui(() => Application.OpenForms.OfType<View>().Single());
                // The single view holds one page view per stored PDF, each one page long; the job
                // without PDF adds none.
                Assert.Equal(new[] { 1, 1 }, Ui(() => All(view).OfType<PdfViewer.PdfPageView>().Select(v => v.PageCount).ToArray()));
                Assert.Equal(new[] { "Protokoll 71", "Protokoll 73" }, Views().Select(t => t.Trim()));
                // The job without PDF is reported in a message, which the single queued reply
                // answers.
                Assert.Contains(Dialogs, d => d.StartsWith("Sendeprotokoll anzeigen: Der Auftrag wurde am"));
            }
        }

        [Fact]
        public void EricReplyAndServerAnswer()
        {
            // A real transmission result supplies reply and server XML that share a transfer
            // ticket.
            var ergebnis = Dorrinex.Business.Global.EricMtApiWrapper.EricTransmission.Send(UStVA, true);
            Auftrag gesendet = J(Status.Fertig, "91"), abgelehnt = J(Status.NichtGesendet, "92"), leer = J(Status.Fertig, "93");
            gesendet.AuftragDetail.RueckgabeXml = ergebnis.RueckgabeXml;
            gesendet.AuftragDetail.ServerXml = ergebnis.ServerXml;
            abgelehnt.EricFehlertext = "Der TransferHeader fehlt.";
            Fresh(gesendet, abgelehnt, leer);
            using (TestHost h = Start())
            {
                Run(h, gesendet, "Elster.List.EricRueckantwort");
                Run(h, gesendet, "Elster.List.ServerAnswer");
                // No answers are queued yet, so the two viewers are read from the open forms:
                // xml[0] is the reply and xml[1] the server answer, in the order opened.
                List<string> xml = Ui(() => Application.OpenForms.Cast<Form>().Where(f => f.Name == "XmlViewer").Select(XmlOf).ToList());
                Assert.Contains(ergebnis.Transferticket, xml[0]);
                Assert.StartsWith("<EricBearbeiteVorgang>", xml[0]);
                Assert.Contains("<TransferTicket>" + ergebnis.Transferticket, xml[1]);

                // Four messages follow, one per job and command.
                Answer(Reply(DialogResult.OK), Reply(DialogResult.OK), Reply(DialogResult.OK), Reply(DialogResult.OK));
                foreach (string command in new[] { "Elster.List.EricRueckantwort", "Elster.List.ServerAnswer" })
                {
                    Run(h, abgelehnt, command);
                    Run(h, leer, command);
                }
                // A job with an ERIC error text shows it for both commands, and a job with neither
                // text shows one message per command with an empty caption. The earlier viewers
                // added no entries.
                Assert.Equal(new[] { "Verarbeitungsfehler: Der TransferHeader fehlt.", ": Es sind keine Informationen zum Rückantwort vorhanden.",
                    "Verarbeitungsfehler: Der TransferHeader fehlt.", ": Es sind keine Informationen zur Serverantwort vorhanden." }, Dialogs);
            }
        }

        [Fact]
        public void AttachmentsByCaseType()
        {
            // The attachment is a Base64 PDF, used both in the database row and inside the XML.
            string anhang = Convert.ToBase64String(Encoding.ASCII.GetBytes(Pdf("Anhang 1")));
            // Steuern: the default branch (here a power of attorney, shown by its own command) reads the attachments from the XML.
            Auftrag nachricht = J(Status.Fertig, "121", null, Unterfallart.ausgehend_creditreform),
                steuern = J(Status.Fertig, "122", UStVA.Replace("</Nutzdaten>", $"<Anhang><Dateibezeichnung>Beleg</Dateibezeichnung><Dateiinhalt>{anhang}</Dateiinhalt></Anhang></Nutzdaten>"), Unterfallart.Vollmacht),
                ebilanz = J(Status.Fertig, "123", null, Unterfallart.eingehend_Bescheid_EBilanz), difin = J(Status.Fertig, "124", null, Unterfallart.ausgehend_BilanzDiFin),
                offenlegung = J(Status.Fertig, "125", null, Unterfallart.ausgehend_OffenlegungDifin);
            // Every case but the Vollmacht job declares one attachment.
            foreach (Auftrag job in new[] { nachricht, ebilanz, difin, offenlegung })
            {
                job.AnzahlAnlagen = 1;
            }
            Fresh(nachricht, steuern, ebilanz, difin, offenlegung);
            // The message with Id 7 links the attachment row to the creditreform job.
            Sql("INSERT INTO eNachricht (Id, idElsterAuftrag) VALUES (7, @p0)", nachricht.Id);
            Sql("INSERT INTO eNachrichtDateianhang (IdNachricht, NachrichtenTyp, DateiName, Hinweis, DateiAsBase64String, ElsterAnhaengeQuelle) VALUES (7, 1, 'Kontoauszug', 'Kontoauszug.pdf', @p0, 1)", anhang);
            string content = Path.Combine(DataPath, "Daten", "EBilanz", "1", "2024", "123", "content.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(content));
            File.WriteAllText(content, "<Bilanz><Bilanzsumme>224465.62</Bilanzsumme></Bilanz>");
            // Only the .htm next to the .xbrl is written; the properties file of job 125 names the
            // .xbrl through sXBRLFilename.
            string xbrl = Path.Combine(DataPath, "Offenlegung", "bericht.xbrl");
            Directory.CreateDirectory(Path.GetDirectoryName(xbrl));
            File.WriteAllText(Path.ChangeExtension(xbrl, ".htm"), "<html><body><h1>Jahresabschluss 2023</h1><p>Muster Bau GmbH</p></body></html>");
            Directory.CreateDirectory(Path.Combine(DataPath, "Eigenschaften"));
            File.WriteAllText(Path.Combine(DataPath, "Eigenschaften", "125.xml"), $"<Properties><Property name=\"sXBRLFilename\" value=\"{xbrl}\"/></Properties>");
            var zeilen = new List<int>();
            // Records the row count of the attachment list, raises the grid's protected
            // OnDoubleClick by reflection to open the attachment, then cancels.
            Action<Form> anhänge = f =>
            {
                DataGridView grid = All(f).OfType<DataGridView>().Single();
                zeilen.Add(grid.Rows.Count);
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { EventArgs.Empty });
                Reply(DialogResult.Cancel)(f);
            };
            // Two attachment lists, then two messages.
            Answer(anhänge, anhänge, Reply(DialogResult.OK), Reply(DialogResult.OK));
            using (TestHost h = Start())
            {
                Run(h, nachricht, "AnlagenAnzeigen");
                Run(h, steuern, "Elster.List.ProtocolsSonstige");
                // Each list shows its one attachment, once from the database table and once from
                // the XML.
                Assert.Equal(new[] { 1, 1 }, zeilen);
                Assert.Equal(new[] { "Anhang 1", "Anhang 1" }, Views().Select(t => t.Trim()));

                Run(h, ebilanz, "AnlagenAnzeigen");
                Run(h, offenlegung, "AnlagenAnzeigen");
                List<string> pdf = Views();
                Assert.Contains("Bilanzsumme: 224465.62", pdf[0]);
                Assert.Contains("Muster Bau GmbH", pdf[1]);
                // Showing the Offenlegung attachment also writes a content.xml with status
                // gesendet into the Offenlegung folder.
                Assert.Contains("<ads_status>gesendet</ads_status>", File.ReadAllText(Path.Combine(DataPath, "Offenlegung", "content.xml")));

                Run(h, difin, "AnlagenAnzeigen");
                var rows = new[] { steuern, nachricht }.Select(j => h.Row(j.Id)).ToArray();
                Ui(() => h.Session.Select(rows));
                Assert.True(h.Execute("AnlagenAnzeigen"));
                // The DiFin case has no PDF, and a selection of two jobs is refused; Skip(2)
                // passes over the first two recorded entries.
                Assert.Equal(new[] { ": Für diesen Fall existiert kein PDF für die Anzeige.", ": Bitte wählen Sie nur einen Elster Auftrag um Anhänge anzuzeigen." },
                    Dialogs.Skip(2));
            }
        }

        [Fact]
        public void ShowsTheElsterXml()
        {
            Auftrag job = J(Status.InArbeit, "141");
            Fresh(job);
            string xml = null;
            Answer(f => { xml = XmlOf(f); Reply(DialogResult.OK)(f); });
            using (TestHost h = Start())
            {
                Run(h, job, "Elster.List.XmlAnzeigen");
            }
            // The viewer gets the job's ElsterXml, here the default UStVA.
            Assert.Contains("<Kz81>10000</Kz81>", xml);
        }

        [Fact]
        public void DoubleClickByStatus()
        {
            // Double-click cases: two with protocol PDFs, a checked-in job without PDF, two failed
            // jobs with reply or error text, and an unsent job.
            Auftrag fertig = J(Status.Fertig, "221"), eingecheckt = J(Status.DokumenteEingecheckt, "223"),
                ohnePdf = J(Status.DokumenteEingecheckt, "224"), antwort = J(Status.NichtGesendet, "225"), text = J(Status.NichtGesendet, "226"), offen = J(Status.InArbeit, "227");
            fertig.AuftragDetail.PdfDaten = Pdf("Protokoll 221");
            eingecheckt.AuftragDetail.PdfDaten = Pdf("Protokoll 223");
            antwort.AuftragDetail.RueckgabeXml = "<Fehler>225</Fehler>";
            text.EricFehlertext = "Fehler 226";
            Fresh(fertig, eingecheckt, ohnePdf, antwort, text, offen);
            Answer(Reply(DialogResult.OK));
            using (TestHost h = Start())
            {
                foreach (Auftrag job in new[] { fertig, eingecheckt, ohnePdf, offen })
                {
                    Run(h, job);
                }
                List<string> pdf = Views();
                // The first two open their stored protocols, the checked-in job without PDF falls
                // back to a printout of its data rather than a preview, and the unsent job gets
                // the preview.
                Assert.Equal(new[] { "Protokoll 221", "Protokoll 223" }, pdf.Take(2).Select(t => t.Trim()));
                Assert.Contains("Kz81: 10000", pdf[2]);
                Assert.DoesNotContain("Vorschau", pdf[2]);
                Assert.Contains("Vor Datenübertragung", pdf[3]);

                // A failed job shows its reply XML if it has one, otherwise its error text in a
                // message.
                Run(h, antwort);
                Run(h, text);
                Assert.Equal("<Fehler>225</Fehler>", Ui(() => XmlOf(Application.OpenForms.Cast<Form>().Single(f => f.Name == "XmlViewer"))));
                // This message is the only dialog entry; the PDF cases showed none.
                Assert.Equal(new[] { "Fehler: Fehler 226" }, Dialogs);
            }
        }

        [Fact]
        public void ProtocolsById()
        {
            Auftrag mit = J(Status.Fertig, "301"), ohne = J(Status.Fertig, "302");
            mit.AuftragDetail.PdfDaten = Pdf("Protokoll 301");
            Fresh(mit, ohne);
            var seiten = new List<int>();
            Answer(f => { seiten.AddRange(All(f).OfType<PdfViewer.PdfPageView>().Select(v => v.PageCount)); Reply(DialogResult.OK)(f); });
            // Runs without a host: only the first id has a PDF and 99999 does not exist, yet one
            // PDF is enough for true and a single page view.
            Assert.True(Ui(() => new ProtokollHelper().ZeigeProtokolleAn(new List<int> { mit.Id, ohne.Id, 99999 })));
            Assert.Equal(new[] { 1 }, seiten);
            // No PDF among the ids, or an empty list of byte arrays, gives false.
            Assert.False(Ui(() => new ProtokollHelper().ZeigeProtokolleAn(new List<int> { ohne.Id })));
            Assert.False(Ui(() => new ProtokollHelper().ZeigeProtokolleAn(new List<byte[]>())));
        }
    }
}
