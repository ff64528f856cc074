/*
 * Runs the list's jobs that reach outside services. These are deletes that write a DSGVO entry and
 * tell the record store, opening files on the desktop, building a support archive and copying
 * message ids. They also cover archiving PDFs with an index, sending to the portal, importing
 * filings, replies and protocols from portal folders, and a timed correction and archive run. The
 * services are reached through folders under PortalRoot and ArchivRoot, the Functions dictionaries
 * ElsterStatus and OffenlegungsStatus, and BSGlobalClass. Portal, Write, Feld and Warte build
 * paths, create files together with their folders, read one database value and poll for a
 * condition.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using DRAVABEX.Applications.Global.Base;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Host;
using ICSharpCode.SharpZipLib.Zip;
using Interop.srvBS;
using Microsoft.Practices.CompositeUI.Commands;
using Xunit;
using static Elrovia.Elster.Tests.TestHost;

namespace Elrovia.Elster.Tests
{
    /// <summary>
    /// The jobs that reach the outside services (portal, archive, record, ERiC, desktop), started as the program
    /// starts; outcomes read in the database, the portal and archive folders and the record store.
    /// </summary>
    public class OutsideServicesTests
    {
        /// <summary>
        /// A new settings object on each access; the portal, log and archive roots are read from
        /// it.
        /// </summary>
        private static ElroviaSettings Settings => new ElroviaSettings();

        /// <summary>
        /// PortalRoot comes first, then the given parts, so Portal("Antworten", "Ok", "1") is
        /// PortalRoot/Antworten/Ok/1.
        /// </summary>
        private static string Portal(params string[] teile) => Path.Combine(new[] { Settings.PortalRoot }.Concat(teile).ToArray());

        /// <summary>
        /// Text is written as UTF-8 bytes through the byte overload.
        /// </summary>
        private static void Write(string path, string text) => Write(path, Encoding.UTF8.GetBytes(text));

        private static void Write(string path, byte[] bytes)
        {
            // The folder is created first, so files can be placed in portal, log or archive paths
            // that do not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// Runs a command that ends by handing a file or folder to the desktop (Process.Start). Debian's Mono 6.8 cannot
        /// hand over a file it cannot run and throws Win32Exception there: that counts as handed over too.
        /// </summary>
        private static bool Öffnet(TestHost h, string command)
        {
            // Record.Exception catches whatever the command throws. The loop walks inner
            // exceptions until it reaches a Win32Exception or the innermost one.
            Exception fehler = Record.Exception(() => h.Execute(command));
            while (fehler?.InnerException != null && !(fehler is System.ComponentModel.Win32Exception))
            {
                fehler = fehler.InnerException;
            }
            // Any other exception, or a Win32Exception whose stack trace does not pass through
            // Process.Start, means the file was not handed over.
            return fehler == null || fehler is System.ComponentModel.Win32Exception && fehler.StackTrace.Contains("Process.Start");
        }

        private static Auftrag Job(Status status, Unterfallart fallart, string steuernummer, Action<Auftrag> mit)
        {
            // Same as TestHost.Job, with the change applied before the job is seeded.
            Auftrag a = TestHost.Job(status, fallart, steuernummer);
            mit(a);
            return a;
        }

        private static void Select(TestHost h, params Auftrag[] jobs)
        {
            // Rows are looked up by job id before the selection is made on the UI thread.
            var rows = jobs.Select(j => h.Row(j.Id)).ToArray();
            Ui(() => h.Session.Select(rows));
        }

        /// <summary>
        /// Reads the command's own status in the work item, not the state of its placed menu items.
        /// </summary>
        private static bool Enabled(TestHost h, string command) => Ui(() => h.WorkItem.Commands[command].Status == CommandStatus.Enabled);

        private static string Feld(int id, string spalte, string tabelle = "ElsterAuftrag") => Sql($"SELECT {spalte} FROM {tabelle} WHERE Id = @p0", id).Single();

        private static bool Warte(Func<bool> bedingung, int sekunden = 30)
        {
            var uhr = Stopwatch.StartNew();
            // Checks every 250 ms until the condition holds or sekunden have passed (30 by
            // default). It then checks once more, so the result is current.
            while (!bedingung() && uhr.Elapsed.TotalSeconds < sekunden)
            {
                Thread.Sleep(250);
            }
            return bedingung();
        }

        /// <summary>
        /// A PDF as the program keeps it (PdfDaten: bytes in the system code page), made by the ERiC stand-in.
        /// </summary>
        private static byte[] Protokoll()
        {
            // UStVA.xml from the Data folder beside this source is sent through
            // EricTransmission.Send, and the Pdf bytes of its result are returned.
            return Dorrinex.Business.Global.EricMtApiWrapper.EricTransmission.Send(File.ReadAllText(Path.Combine(Quelle(), "Data", "UStVA.xml")), true).Pdf;
        }

        private static string Quelle([System.Runtime.CompilerServices.CallerFilePath] string datei = "") => Path.GetDirectoryName(datei);

        [Fact]
        public void DeleteRemovesSentJobsWithDsgvoEntryAndTellsTheRecordExceptForDisclosures()
        {
            // Four jobs with document ids 301 to 304: a sent UStVA, a sent disclosure, an open
            // UStVA and a sent UStVA whose delete will fail.
            Auftrag sent = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "1", a => { a.DocumentId = 301; a.GesendetAm = new DateTime(2024, 2, 1); });
            Auftrag offen = Job(Status.Fertig, Unterfallart.Offenlegung, "2", a => { a.DocumentId = 302; a.GesendetAm = new DateTime(2024, 2, 2); });
            Auftrag bleibt = Job(Status.InArbeit, Unterfallart.Umsatzsteuervoranmeldung, "3", a => a.DocumentId = 303);
            Auftrag fehlgeschlagen = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "4", a => { a.DocumentId = 304; a.GesendetAm = new DateTime(2024, 2, 4); });
            Fresh(sent, offen, bleibt, fehlgeschlagen);
            using (TestHost h = Start())
            {
                // A delete whose save fails (the DSGVO table is away for a moment) is undone: no later save removes the job.
                Sql("RENAME TABLE DsgvoProtokollElster TO DsgvoProtokollElsterWeg");
                // With the DSGVO table renamed, the delete of fehlgeschlagen cannot save its
                // entry. The table gets its name back before the other deletes run.
                Select(h, fehlgeschlagen);
                // Yes confirms the delete question; Answer is set before each Execute.
                Answer(Reply(DialogResult.Yes));
                Assert.True(h.Execute("Delete"));
                Sql("RENAME TABLE DsgvoProtokollElsterWeg TO DsgvoProtokollElster");
                foreach (Auftrag a in new[] { sent, offen })
                {
                    Select(h, a);
                    Answer(Reply(DialogResult.Yes));
                    Assert.True(h.Execute("Delete"));
                }
            }
            // The remaining ids are bleibt, never deleted, and fehlgeschlagen, whose failed delete
            // was not carried along by the later saves.
            Assert.Equal(new[] { bleibt.Id.ToString(), fehlgeschlagen.Id.ToString() }, Sql("SELECT Id FROM ElsterAuftrag ORDER BY Id"));
            // One DSGVO row with Aktion 2 per deleted job, ordered by Fallart: the UStVA (50) and
            // the disclosure (600), each with person, number, names and year.
            Assert.Equal(new[] { "1|10001|Mandant 1|ma1|Mitarbeiter 1|50|2024", "1|10001|Mandant 1|ma1|Mitarbeiter 1|600|2024" },
                Sql("SELECT CONCAT_WS('|', PersonId, Nummer, Kurzname, LoginName, MitarbeiterName, Fallart, Jahr) FROM DsgvoProtokollElster WHERE Aktion = 2 ORDER BY Fallart"));
            // The record store gets status 0 for document 301. The disclosure 302 and the failed
            // 304 are not told.
            Assert.Equal(0, Functions.ElsterStatus[301]);
            Assert.False(Functions.ElsterStatus.ContainsKey(302));
            Assert.False(Functions.ElsterStatus.ContainsKey(304));
        }

        [Fact]
        public void DeleteRules_StatusRightPasswordOptionAndTheYearAfterSending()
        {
            // Sent 10, 400 and 100 days ago, plus an open job. alt and jung differ only in how
            // long ago they were sent.
            Auftrag fertig = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "1", a => a.GesendetAm = DateTime.Now.AddDays(-10));
            Auftrag alt = Job(Status.Empfangen, Unterfallart.Umsatzsteuervoranmeldung, "2", a => a.GesendetAm = DateTime.Now.AddDays(-400));
            Auftrag jung = Job(Status.Empfangen, Unterfallart.Umsatzsteuervoranmeldung, "3", a => a.GesendetAm = DateTime.Now.AddDays(-100));
            Auftrag offen = Job(Status.InArbeit, Unterfallart.Umsatzsteuervoranmeldung, "4", a => { });
            Fresh(fertig, alt, jung, offen);
            var ohneRecht8 = new HostStartOptions();
            ohneRecht8.FehlendeRechte.Add(8);
            using (TestHost h = Start(ohneRecht8))
            {
                // The Empfangen job sent 400 days ago may be deleted, while the one sent 100 days
                // ago may not.
                Select(h, alt);
                Assert.True(Enabled(h, "Delete"));
                Select(h, jung);
                Assert.False(Enabled(h, "Delete"));

                // Without right 8 a sent job stays, nothing is asked; an open job needs no right.
                Select(h, fertig);
                // Execute still returns true, although the job stays.
                Assert.True(h.Execute("Delete"));
                Assert.Empty(Dialogs);
                Select(h, offen);
                // The open job still asks, and Yes deletes it.
                Answer(Reply(DialogResult.Yes));
                Assert.True(h.Execute("Delete"));
            }
            // Three jobs remain: fertig, alt and jung.
            Assert.Equal(3, Sql("SELECT Id FROM ElsterAuftrag").Count);
            Assert.Empty(Sql("SELECT Id FROM ElsterAuftrag WHERE Id = @p0", offen.Id));

            // A wrong password of the file refuses the delete.
            using (TestHost h = Start(new HostStartOptions { Passwort = "geheim" }, fresh: false))
            {
                Select(h, fertig);
                // The file is given a password, and the prompt is answered with a different one.
                Answer(Type("falsch"));
                Assert.True(h.Execute("Delete"));
            }
            Assert.Single(Sql("SELECT Id FROM ElsterAuftrag WHERE Id = @p0", fertig.Id));

            // The delete option stored as false for employee 1 turns Delete off for both jobs that
            // allowed it before.
            Sql("INSERT INTO ElsterSettings (EmployeeId, Name, Value) VALUES (1, 'DRAVABEX.Akte.Options.Elster.AuftragLoeschen', 'false')");
            using (TestHost h = Start(fresh: false))
            {
                Select(h, fertig);
                Assert.False(Enabled(h, "Delete"));
                Select(h, alt);
                Assert.False(Enabled(h, "Delete"));
            }
        }

        [Fact]
        public void OpensTheDsgvoInformationSheet()
        {
            Fresh(TestHost.Job(Status.InArbeit));
            // The sheet is placed under DataPath/NG/Hilfe/Elster with real PDF bytes from
            // Protokoll.
            string blatt = Path.Combine(DataPath, "NG", "Hilfe", "Elster", "Informationen_zu_Artikel_12_bis_14_Datenschutz-Grundverordnung.pdf");
            Write(blatt, Protokoll());
            using (TestHost h = Start())
            {
                Assert.True(Öffnet(h, "Elster.List.Elsterinformationsschreiben"));
            }
        }

        [Fact]
        public void OpensTheEricLogOrSaysItIsMissing()
        {
            Fresh(TestHost.Job(Status.InArbeit));
            string log = Path.Combine(Settings.ElsterLogPath, "eric.log");
            using (TestHost h = Start())
            {
                // The first run finds no log and shows an OK dialog that names the expected path.
                Answer(Reply(DialogResult.OK));
                Assert.True(h.Execute("Elster.List.EricLog"));
                Assert.Contains($"Log {log} nicht vorhanden.", Dialogs.Single());
                Write(log, "ERiC log");
                // Once the log is written, the same command hands it to the desktop.
                Assert.True(Öffnet(h, "Elster.List.EricLog"));
            }
        }

        [Fact]
        public void FetchAssessmentsOpensTheHostDialogWithStaffOfficeAndSystem()
        {
            Auftrag job = TestHost.Job(Status.InArbeit);
            Fresh(job);
            using (TestHost h = Start(new HostStartOptions { MitId = 3, ZustKanzlei = 9 }))
            {
                Select(h, job);
                Answer(Reply(DialogResult.OK));
                Assert.True(h.Execute("Elster.List.FetchAssessments"));
                // The dialog text carries employee 3 and office 9 from the start options, followed
                // by the system type.
                Assert.Equal("Bescheidabruf: Bescheide abholen: Mitarbeiter 3, Kanzlei 9, System geBasisSystemTypDATEV", Dialogs.Single());
            }
        }

        [Fact]
        public void ShowsTheTaxAccountNote()
        {
            Fresh(TestHost.Job(Status.InArbeit));
            using (TestHost h = Start())
            {
                Answer(Reply(DialogResult.OK));
                Assert.True(h.Execute("Elster.List.Steuerkontenabfrage"));
                Assert.Contains("Bitte nutzen Sie für die Steuerkontenabfrage das Dokument StKtoBRM.", Dialogs.Single());
            }
        }

        [Fact]
        public void SupportCaseIsAPasswordZipWithTheJobsFilesAndPortalMessages()
        {
            var guid = Guid.NewGuid();
            Auftrag job = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "1", a =>
            {
                a.Guid = guid;
                a.AuftragDetail = new AuftragDetail { ElsterXml = "<Elster>Daten</Elster>", ServerXml = "<Server>Antwort</Server>", RueckgabeXml = "<Rueckgabe/>", PdfDaten = "%PDF-1.4 Protokoll" };
            });
            Fresh(job);
            // An assessment row linked to the job through IdElster, together with its data row,
            // becomes Bescheiddatensatz.txt in the archive.
            Sql("INSERT INTO TAX_Bescheid (ID, IdElster) VALUES (1, @p0)", job.Id);
            Sql("INSERT INTO TAX_Bescheid_Daten (IDBescheid, ElsterBescheiddatensatz) VALUES (1, 'Bescheid 2024')");
            Write(Path.Combine(Settings.ElsterLogPath, "eric.log"), "ERiC log");
            // An unread portal message with two Elster elements, one carrying the job's Guid and
            // one a random Guid.
            Write(Portal("Antworten", "Ungelesen", "1", "nachricht-15.xml"), $"<Nachricht><Elster><ID>{guid}</ID><Status>Erfolg</Status></Elster><Elster><ID>{Guid.NewGuid()}</ID></Elster></Nachricht>");
            // The archive name joins the year, the client number, 1, the enum name of the job's
            // Fallart and a fixed suffix, under DataPath/Protokolle.
            string zip = Path.Combine(DataPath, "Protokolle", $"2024_10001_1_{Enum.GetName(typeof(Unterfallart), job.Fallart)}_DatenAusExternemService_Elsterarchiv.zip");
            using (TestHost h = Start())
            {
                Select(h, job);
                Answer(Reply(DialogResult.OK));
                // Öffnet is used because the command ends by handing the archive to the desktop.
                Assert.True(Öffnet(h, "Elster.List.SupportfallErzeugen"));
                Assert.Contains("Das Archiv " + zip + " wurde erstellt.", Dialogs.Single());
            }
            using (var datei = new ZipFile(zip) { Password = "<ZIP_PASSWORD>" })
            {
                // Entries are read through the archive password and decoded with Encoding.Default,
                // the code page PdfDaten is kept in.
                var inhalt = datei.Cast<ZipEntry>().ToDictionary(e => e.Name, e => new StreamReader(datei.GetInputStream(e), Encoding.Default).ReadToEnd());
                // Ordinal order compares code points: "Record" sorts before "Rückgabe" because 'e'
                // is below 'ü'.
                Assert.Equal(new[] { "Bescheiddatensatz.txt", "Elster.xml", "Eric.log", "Messages.txt", "Protokoll.pdf", "Record.xml", "Rückgabe.xml", "Serverantwort.xml" }, inhalt.Keys.OrderBy(k => k, StringComparer.Ordinal));
                Assert.Equal("Bescheid 2024", inhalt["Bescheiddatensatz.txt"]);
                Assert.Equal("%PDF-1.4 Protokoll", inhalt["Protokoll.pdf"]);
                // Record.xml holds the job's fields. ServerXml is found by local name, so a
                // namespace on the element does not matter.
                Assert.Equal("<Server>Antwort</Server>", XElement.Parse(inhalt["Record.xml"]).Elements().Single(e => e.Name.LocalName == "ServerXml").Value);
                var nachricht = XElement.Parse(inhalt["Messages.txt"]).Elements("Message").Single();
                // The message's Id is its file name without extension, and the kept Elster element
                // is the one with the job's Guid.
                Assert.Equal("nachricht-15", (string)nachricht.Element("Id"));
                Assert.Equal(guid.ToString(), (string)nachricht.Element("Elster").Element("ID"));
            }
            // A failure while the case is built (an unread message whose ID is no Guid) is reported as such.
            File.Delete(zip);
            // The earlier archive was deleted just before. A message whose ID is no Guid now makes
            // building the case fail, and the last check shows that no archive is left behind.
            Write(Portal("Antworten", "Ungelesen", "1", "nachricht-15b.xml"), "<Nachricht><Elster><ID>keine-guid</ID></Elster></Nachricht>");
            using (TestHost h = Start(fresh: false))
            {
                Select(h, job);
                Answer(Reply(DialogResult.OK));
                // Run with Execute, since the failure ends in the dialog checked below.
                Assert.True(h.Execute("Elster.List.SupportfallErzeugen"));
                Assert.Contains("Das Archiv " + zip + " konnte nicht erstellt werden", Dialogs.Single());
            }
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void MessageIdsOfFinalReceivedAndCheckedInJobsGoToTheClipboard()
        {
            Auftrag endgültig = Job(Status.EndgültigDurchgeführt, Unterfallart.Umsatzsteuervoranmeldung, "1", a => a.Guid = Guid.NewGuid());
            Auftrag eingecheckt = Job(Status.DokumenteEingecheckt, Unterfallart.Umsatzsteuervoranmeldung, "2", a => a.Guid = Guid.NewGuid());
            Auftrag offen = Job(Status.InArbeit, Unterfallart.Umsatzsteuervoranmeldung, "3", a => a.Guid = Guid.NewGuid());
            Fresh(endgültig, eingecheckt, offen);
            using (TestHost h = Start())
            {
                Select(h, endgültig, eingecheckt, offen);
                Answer(Reply(DialogResult.OK));
                Assert.True(h.Execute("Elster.List.MeldungsIdsAnzeigen"));
                string ablage = Ui(() => Clipboard.GetText());
                // Only the Guids of the final and the checked-in jobs are copied, one per line.
                // The open job's Guid is left out, and sorting both sides ignores their order.
                Assert.Equal(new[] { endgültig.Guid.ToString(), eingecheckt.Guid.ToString() }.OrderBy(g => g), ablage.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(g => g));
                Assert.Contains("Die MeldungsIds wurden in die Zwischenablage kopiert", Dialogs.Single());
                Assert.Contains(eingecheckt.Guid.ToString(), Dialogs.Single());
            }
        }

        [Fact]
        public void ArchiveReceivesThePdfWithItsIndexAndTheJobIsMarked()
        {
            // The PDF bytes become a string through Encoding.Default, the form PdfDaten keeps. The
            // byte comparison at the end turns it back the same way.
            string pdf = Encoding.Default.GetString(Protokoll());
            Auftrag job = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "1", a =>
            {
                a.Zeitraum = SequenceTypes.März; a.Transferticket = "tt18"; a.MitarbeiterId = 7; a.GesendetAm = new DateTime(2024, 4, 10, 8, 30, 0);
                a.AuftragDetail.PdfDaten = pdf;
            });
            Fresh(job);
            using (TestHost h = Start())
            {
                Select(h, job);
                // The two commands each make one archive folder with its own Index.xml.
                Assert.True(h.Execute("AnArchivSendenMitIndex"));
                Assert.True(h.Execute("AnArchivSendenBriefkorb"));
            }
            // Sorting on Briefkorb puts the entry with index maintenance (Briefkorb false) first.
            var einträge = Directory.GetDirectories(Settings.ArchivRoot).Select(d => XElement.Load(Path.Combine(d, "Index.xml"))).OrderBy(x => (bool)x.Attribute("Briefkorb")).ToList();
            Assert.Equal(new[] { "true|false", "false|true" }, einträge.Select(x => x.Attribute("MitIndexPflege").Value + "|" + x.Attribute("Briefkorb").Value));
            XElement index = einträge[0];
            // Client 1, archiving and responsible clerk both 7 from MitarbeiterId, the year, a
            // name from the case type, register Umsatzsteuer, the March period as CustomData, and
            // the source.
            Assert.Equal("1|7|7|2024|Elster- Erklärung Umsatzsteuer-Voranmeldung|Umsatzsteuer|<Zeitraum>=01.03.2024#<Zeitraum bis>=31.03.2024|ElsterList",
                string.Join("|", new[] { "ClientID", "ArchivingClerkID", "ResponsibleClerkID", "Year", "Name", "Register", "CustomData", "Source" }.Select(n => index.Attribute(n).Value)));
            // The archiving date is the job's send time, not the time of archiving.
            Assert.Equal(new DateTime(2024, 4, 10, 8, 30, 0), (DateTime)index.Attribute("ArchivingDate"));
            // The key is P1_ followed by the transfer ticket and .pdf.
            Assert.Equal("P1_tt18.pdf", Path.GetFileName(index.Attribute("Key").Value));
            Assert.Equal(Encoding.Default.GetBytes(pdf), File.ReadAllBytes(Path.Combine(Directory.GetDirectories(Settings.ArchivRoot)[0], "P1_tt18.pdf")));
            // After archiving, ArchivStatus reads 2.
            Assert.Equal("2", Feld(job.Id, "ArchivStatus"));
        }

        [Fact]
        public void ArchiveRules_PeriodOfGibZeiträumeAndRegisterOfGibSachgebiet()
        {
            // Each row pairs a case type and period with its expected register and its first and
            // last day. The January-to-March variant in 2016 ends on the last day of February, the
            // 29th in that leap year. NullJahr spans the whole year, and Standard gets an empty
            // register.
            var fälle = new (Unterfallart fallart, SequenceTypes zeitraum, int jahr, string register, string von, string bis)[]
            {
                (Unterfallart.Einkommensteuererklärung, SequenceTypes.Jahr, 2023, "Jahresabschluss", "01.01.2023", "31.12.2023"),
                (Unterfallart.Einkommensteuervorauszahlung, SequenceTypes.ERster_Qu, 2023, "Einkommensteuer", "01.01.2023", "31.03.2023"),
                (Unterfallart.Kapitalertragsteuer, SequenceTypes.ZWeiter_Qu, 2023, "Kapitalertragsteuer", "01.04.2023", "30.06.2023"),
                (Unterfallart.Gewerbesteuererklärung, SequenceTypes.DRitter_Qu, 2023, "Gewerbesteuer", "01.07.2023", "30.09.2023"),
                (Unterfallart.Körperschaftsteuererklärung, SequenceTypes.FVierter_Qu, 2023, "Körperschaftsteuer", "01.10.2023", "31.12.2023"),
                (Unterfallart.ZusammenfassendeMeldung, SequenceTypes.QQuartalJanuarFebruarMärz, 2016, "Finanzbuchhaltung", "01.01.2016", "29.02.2016"),
                (Unterfallart.Gewinnfeststellungserklärung, SequenceTypes.QQuartalAprilMai, 2023, "Ges. und einh. Gewinnfeststellung", "01.04.2023", "31.05.2023"),
                (Unterfallart.SonstigeErklärungen, SequenceTypes.QQuartalJuliAugust, 2023, "Sonstige Erklärungen und Anträge", "01.07.2023", "31.08.2023"),
                (Unterfallart.Standard, SequenceTypes.QQuartalOktoberNovember, 2023, "", "01.10.2023", "30.11.2023"),
                (Unterfallart.Vollmacht, SequenceTypes.NullJahr, 2023, "Steuern", "01.01.2023", "31.12.2023"),
            };
            // Each job gets its own tax number and the ticket "t" plus its index, so its archive
            // key P1_t{i}.pdf finds it again.
            var jobs = fälle.Select((f, i) => Job(Status.DokumenteEingecheckt, f.fallart, "St" + i, a =>
            {
                a.Zeitraum = f.zeitraum; a.Jahr = f.jahr; a.Transferticket = "t" + i; a.AuftragDetail.PdfDaten = "%PDF " + i;
            })).ToArray();
            Fresh(jobs);
            using (TestHost h = Start())
            {
                Select(h, jobs);
                Assert.True(h.Execute("AnArchivSenden"));
            }
            // The index entries are keyed by the file name taken from their Key attribute.
            var index = Directory.GetDirectories(Settings.ArchivRoot).Select(d => XElement.Load(Path.Combine(d, "Index.xml")))
                .ToDictionary(x => Path.GetFileName(x.Attribute("Key").Value));
            for (int i = 0; i < fälle.Length; i++)
            {
                XElement x = index[$"P1_t{i}.pdf"];
                // Register and CustomData are compared as one string per row, with the period
                // written as <Zeitraum>=from#<Zeitraum bis>=to.
                Assert.Equal($"{fälle[i].register}|<Zeitraum>={fälle[i].von}#<Zeitraum bis>={fälle[i].bis}", x.Attribute("Register").Value + "|" + x.Attribute("CustomData").Value);
            }
        }

        [Fact]
        public void OneClickSendsThePdfToThePortalAsUploadOrMessage()
        {
            Auftrag job = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "1", a => { a.Zeitraum = SequenceTypes.März; a.Transferticket = "tt19"; a.AuftragDetail.PdfDaten = "%PDF-1.4 OneClick"; });
            Auftrag ohnePdf = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "2", a => { });
            Fresh(job, ohnePdf);
            using (TestHost h = Start())
            {
                Select(h, ohnePdf);
                // Without PDF data, both portal commands return false and write nothing.
                Assert.False(h.Execute("AnOneClickDokumenteSenden"));
                Assert.False(h.Execute("AlsOneClickCommunikationVersenden"));
                Select(h, job);
                Assert.True(h.Execute("AnOneClickDokumenteSenden"));
                Assert.True(h.Execute("AlsOneClickCommunikationVersenden"));
            }
            // Each command writes one folder: the upload under Ausgang/OneClick/1 and the message
            // under Ausgang/Nachrichten/1.
            string upload = Directory.GetDirectories(Portal("Ausgang", "OneClick", "1")).Single();
            XElement auftrag = XElement.Load(Path.Combine(upload, "Auftrag.xml"));
            // A description from case type and year, category 101, the March period as first and
            // last day, and Gesendet true.
            Assert.Equal("Elsterprotokoll Umsatzsteuer-Voranmeldung 2024|101|2024-03-01|2024-03-31|true",
                string.Join("|", new[] { "Beschreibung", "Kategorie", "Von", "Bis", "Gesendet" }.Select(n => auftrag.Attribute(n).Value)));
            Assert.Equal("P1_tt19.pdf", auftrag.Element("Datei").Attribute("Name").Value);
            Assert.Equal("%PDF-1.4 OneClick", File.ReadAllText(Path.Combine(upload, "P1_tt19.pdf")));
            string nachricht = Directory.GetDirectories(Portal("Ausgang", "Nachrichten", "1")).Single();
            XElement n = XElement.Load(Path.Combine(nachricht, "Nachricht.xml"));
            Assert.Equal("Elsterprotokoll Umsatzsteuer-Voranmeldung 2024|true|P1_tt19.pdf", n.Attribute("Betreff").Value + "|" + n.Attribute("Gesendet").Value + "|" + n.Element("Datei").Attribute("Name").Value);
            Assert.True(File.Exists(Path.Combine(nachricht, "P1_tt19.pdf")));
        }

        [Fact]
        public void OnlineFilingsBecomeJobsWithPostBookEntryAndThePortalIsTold()
        {
            var guid = Guid.NewGuid();
            // Builds one portal filing. idMandant is a whole attribute or empty, and id defaults
            // to the shared guid.
            string filing(string idMandant, Guid? id = null) => $"<Portalauftrag {idMandant} IdMitarbeiter=\"5\" Erstellung=\"2024-03-05T10:15:00\" Betreff=\"UStVA März\">" +
                $"<Portal><ID>{id ?? guid}</ID><Transferticket>tt23</Transferticket><Kopf><Verfahren>ElsterAnmeldung</Verfahren><DatenArt>UStVA</DatenArt>" +
                "<Testmerker>700000004</Testmerker><EricVersion>41.2.6</EricVersion></Kopf><Meta><Unterfallart>50</Unterfallart><Zeitraum>2024</Zeitraum>" +
                "<StNr>9198012345678</StNr><Aktenzeichen>AZ-23</Aktenzeichen></Meta><NutzdatenHeader><Empfaenger>9198</Empfaenger></NutzdatenHeader>" +
                "<Datensatz><Elster xmlns=\"http://www.elster.de/elsterxml/schema/v11\"><Kz81>1000</Kz81></Elster></Datensatz></Portal></Portalauftrag>";
            // No jobs are seeded; every job comes from the import.
            Fresh();
            // A central file gets the filings of every client: this one is another client's than the opened person's.
            Write(Portal("Auftraege", "Ok", "7", "online-23.xml"), filing("IdMandant=\"7\""));
            // Client 7's folder also holds a filing without any IdMandant.
            Write(Portal("Auftraege", "Ok", "7", "ohne-mandant.xml"), filing(""));
            // The opened client has no office assigned: its filing gets office 0.
            Write(Portal("Auftraege", "Ok", "1", "ohne-kanzlei.xml"), filing("IdMandant=\"1\"", Guid.NewGuid()));
            // Post book entries are switched on for Unterfallart 50, the case type in the filing's
            // Meta.
            Sql("INSERT INTO ElsterSettings (EmployeeId, Name, Value) VALUES (1, 'DRAVABEX.Akte.Options.Elster.Postbucheintrag.50', 'true')");
            var options = new HostStartOptions { Aktentyp = 4 };
            options.Cache = options.CreateCache();
            // The opened client 1 has no office; its own filing, with a fresh Guid, is checked for
            // office 0 below.
            options.Cache.Clients.Client.Office = null;
            // The empty block is enough: the import runs while the host starts, and the results
            // are read after it closes.
            using (TestHost h = Start(options))
            {
            }
            Assert.Equal("0", Sql("SELECT KanzleiId FROM ElsterAuftrag WHERE PersonId = 1").Single());
            // The mapping for client 7's filing: PersonId 7, status 2, Fallart 50, year from
            // Zeitraum, MitarbeiterId 5 and office 1. Then come the ticket, Testfall 1, Betreff,
            // tax office 9198 from Empfaenger, the ERiC version, tax number, client 7's short name
            // and number, and the creation time as send time.
            Assert.Equal("7|2|50|2024|5|1|tt23|1|UStVA März|9198|41.2.6|9198012345678|Mandant 7|7|2024-03-05 10:15:00",
                Sql("SELECT CONCAT_WS('|', PersonId, Status, Fallart, Jahr, MitarbeiterId, KanzleiId, Transferticket, Testfall, Betreff, FinanzamtNr, EricVersion, Steuernummer, Kurzname, Nummer, DATE_FORMAT(GesendetAm, '%Y-%m-%d %H:%i:%s')) FROM ElsterAuftrag WHERE Guid = @p0", guid.ToString()).Single());
            Assert.Contains("<Kz81>1000</Kz81>", Sql("SELECT ElsterXml FROM ElsterAuftragDetail JOIN ElsterAuftrag USING (Id) WHERE PersonId = 7").Single());
            Assert.Equal("7|9198|AZ-23|2024|UStVA März", Sql("SELECT CONCAT_WS('|', PersonId, FinanzamtNr, Aktenzeichen, Jahr, Betreff) FROM Postbuch WHERE PersonId = 7").Single());
            // The imported file moves to Verarbeitet/Auftraege/7, while the filing without
            // IdMandant stays in Ok/7.
            Assert.True(File.Exists(Portal("Verarbeitet", "Auftraege", "7", "online-23.xml")));
            Assert.Equal(new[] { "ohne-mandant.xml" }, Directory.GetFiles(Portal("Auftraege", "Ok", "7")).Select(Path.GetFileName));
        }

        [Fact]
        public void RepliesAndProtocolsUpdateTheJobsTheRecordAndThePortal()
        {
            Guid g1 = Guid.NewGuid(), g2 = Guid.NewGuid(), g3 = Guid.NewGuid();
            // Three queued jobs with known Guids and document ids 241 to 243.
            Auftrag erfolg = Job(Status.DatenübertragungWarteschlange, Unterfallart.Umsatzsteuervoranmeldung, "1", a => { a.Guid = g1; a.DocumentId = 241; });
            Auftrag fehler = Job(Status.DatenübertragungWarteschlange, Unterfallart.Umsatzsteuervoranmeldung, "2", a => { a.Guid = g2; a.DocumentId = 242; });
            Auftrag offenlegung = Job(Status.DatenübertragungWarteschlange, Unterfallart.Offenlegung, "3", a => { a.Guid = g3; a.DocumentId = 243; });
            Fresh(erfolg, fehler, offenlegung);
            // One message carries a success and an error for two filings and a success for the
            // disclosure.
            Write(Portal("Antworten", "Ok", "1", "antwort-24.xml"), "<Nachricht>" +
                $"<Elster><ID>{g1}</ID><Status>Erfolg</Status><Zeitstempel>2024-03-10T09:00:00</Zeitstempel><Sendedatum>2024-03-10T08:59:00</Sendedatum><Transferticket>tt24</Transferticket></Elster>" +
                $"<Elster><ID>{g2}</ID><Status>Fehler</Status><Zeitstempel>2024-03-10T09:01:00</Zeitstempel><FehlerCode>610301</FehlerCode><Fehlertext>Nutzdaten abgelehnt</Fehlertext></Elster>" +
                $"<Offenlegung><ID>{g3}</ID><Status>Erfolg</Status><Zeitstempel>2024-03-11T10:00:00</Zeitstempel><Sendedatum>2024-03-11T09:00:00</Sendedatum><Auftragsnummer>AN-24</Auftragsnummer></Offenlegung></Nachricht>");
            byte[] pdf = Protokoll();
            Write(Portal("Protokolle", "Ok", "1", g1 + ".pdf"), pdf);
            // g2's protocol comes as a password-protected zip holding Protokoll.pdf, and g1's as a
            // bare PDF.
            using (var zip = new ZipOutputStream(File.Create(Portal("Protokolle", "Ok", "1", g2 + ".zip"))) { Password = "<ZIP_PASSWORD>" })
            {
                zip.PutNextEntry(new ZipEntry("Protokoll.pdf"));
                zip.Write(pdf, 0, pdf.Length);
            }
            // A protocol whose Guid matches no job.
            Write(Portal("Protokolle", "Ok", "1", Guid.NewGuid() + ".pdf"), "ohne Auftrag");
            using (TestHost h = Start())
            {
            }
            // The success gives status 3, ticket tt24 and the send time from Sendedatum.
            Assert.Equal("3|tt24|2024-03-10 08:59:00", Sql("SELECT CONCAT_WS('|', Status, Transferticket, DATE_FORMAT(GesendetAm, '%Y-%m-%d %H:%i:%s')) FROM ElsterAuftrag WHERE Id = @p0", erfolg.Id).Single());
            // The error gives status 4, the ERiC error code and text, and a send time equal to
            // Zeitstempel; this element has no Sendedatum.
            Assert.Equal("4|610301|Nutzdaten abgelehnt|2024-03-10 09:01:00", Sql("SELECT CONCAT_WS('|', Status, EricFehlercode, EricFehlertext, DATE_FORMAT(GesendetAm, '%Y-%m-%d %H:%i:%s')) FROM ElsterAuftrag WHERE Id = @p0", fehler.Id).Single());
            // The disclosure's Auftragsnummer becomes its Transferticket.
            Assert.Equal("3|AN-24", Sql("SELECT CONCAT_WS('|', Status, Transferticket) FROM ElsterAuftrag WHERE Id = @p0", offenlegung.Id).Single());
            // In the record store, 241 gets 2, the failed 242 is not told, and 243 gets a
            // disclosure tuple of success, send time and order number.
            Assert.Equal(2, Functions.ElsterStatus[241]);
            Assert.False(Functions.ElsterStatus.ContainsKey(242));
            Assert.Equal(Tuple.Create(true, new DateTime(2024, 3, 11, 9, 0, 0), "AN-24"), Functions.OffenlegungsStatus[243]);
            foreach (Auftrag a in new[] { erfolg, fehler })
            {
                // The bare PDF and the zipped one both end up in PdfDaten with the original bytes,
                // so the zip was opened with its password.
                Assert.Equal(pdf, Encoding.Default.GetBytes(Feld(a.Id, "PdfDaten", "ElsterAuftragDetail")));
            }
            // The Ok folders end up empty. Verarbeitet receives the one message and all three
            // protocols, including the one without a job.
            Assert.Empty(Directory.GetFiles(Portal("Antworten", "Ok", "1")));
            Assert.Empty(Directory.GetFiles(Portal("Protokolle", "Ok", "1")));
            Assert.Equal(1, Directory.GetFiles(Portal("Verarbeitet", "Antworten", "1")).Length);
            Assert.Equal(3, Directory.GetFiles(Portal("Verarbeitet", "Protokolle", "1")).Length);
        }

        [Fact]
        public void ReplyRules_OrphansAreKeptThirtyDaysAndAMessageIsMarkedOnlyWhenAllItsElementsAreDone()
        {
            Guid bekannt = Guid.NewGuid();
            Auftrag job = Job(Status.DatenübertragungWarteschlange, Unterfallart.Umsatzsteuervoranmeldung, "1", a => a.Guid = bekannt);
            Fresh(job);
            // One element for the given Guid, with a Zeitstempel the given number of days before
            // today.
            string element(Guid g, int tage) => $"<Elster><ID>{g}</ID><Status>Erfolg</Status><Zeitstempel>{DateTime.Today.AddDays(-tage):s}</Zeitstempel><Transferticket>tt-r</Transferticket></Elster>";
            // alt is an unknown job 31 days old, jung an unknown job 5 days old, and gemischt
            // holds one known and one unknown element from 1 day ago.
            Write(Portal("Antworten", "Ok", "1", "alt.xml"), $"<N>{element(Guid.NewGuid(), 31)}</N>");
            Write(Portal("Antworten", "Ok", "1", "jung.xml"), $"<N>{element(Guid.NewGuid(), 5)}</N>");
            Write(Portal("Antworten", "Ok", "1", "gemischt.xml"), $"<N>{element(bekannt, 1)}{element(Guid.NewGuid(), 1)}</N>");
            using (TestHost h = Start())
            {
                // A refresh runs in addition to the start, and the checks below still hold after
                // it.
                Ui(() => h.Session.Refresh());
            }
            // jung stays within thirty days, and gemischt stays because one of its elements is
            // unresolved. alt moves to Verarbeitet.
            Assert.Equal(new[] { "gemischt.xml", "jung.xml" }, Directory.GetFiles(Portal("Antworten", "Ok", "1")).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal(new[] { "alt.xml" }, Directory.GetFiles(Portal("Verarbeitet", "Antworten", "1")).Select(Path.GetFileName));
            // The known element of gemischt is still applied to its job.
            Assert.Equal("3|tt-r", Sql("SELECT CONCAT_WS('|', Status, Transferticket) FROM ElsterAuftrag WHERE Id = @p0", job.Id).Single());
        }

        [Fact]
        public void TimedJobsRunTheCorrectionOnceAndArchiveWaitingJobs()
        {
            string protokolle = Path.Combine(DataPath, "Protokolle");
            // Jobs of 2017 for persons 11 to 15 with differing case types, send times and Kz81
            // values; wartet is marked for sending to the archive.
            Auftrag gewSt = Job(Status.Fertig, Unterfallart.Gewerbesteuererklärung, "g", a => { a.PersonId = 11; a.Jahr = 2017; a.GesendetAm = new DateTime(2017, 3, 1, 10, 0, 0); });
            Auftrag ust = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "u1", a => { a.PersonId = 12; a.Jahr = 2017; a.GesendetAm = new DateTime(2017, 2, 1, 9, 0, 0); a.AuftragDetail.ElsterXml = "<Elster><Anmeldungssteuern><Kz81>0</Kz81></Anmeldungssteuern></Elster>"; });
            Auftrag ustSpäter = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "u2", a => { a.PersonId = 12; a.Jahr = 2017; a.GesendetAm = new DateTime(2017, 5, 1, 9, 0, 0); });
            Auftrag gewerblich = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "u3", a => { a.PersonId = 13; a.Jahr = 2017; a.GesendetAm = new DateTime(2017, 2, 2, 9, 0, 0); a.AuftragDetail.ElsterXml = "<Elster><Anmeldungssteuern><Kz81>1000</Kz81></Anmeldungssteuern></Elster>"; });
            Auftrag mitESt = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "u4", a => { a.PersonId = 14; a.Jahr = 2017; a.GesendetAm = new DateTime(2017, 2, 3, 9, 0, 0); });
            Auftrag eSt = Job(Status.Fertig, Unterfallart.Einkommensteuererklärung, "e4", a => { a.PersonId = 14; a.Jahr = 2017; a.GesendetAm = new DateTime(2017, 7, 3, 9, 0, 0); });
            Auftrag schonErledigt = Job(Status.Fertig, Unterfallart.Gewerbesteuererklärungsinfo, "g5", a => { a.PersonId = 15; a.Jahr = 2017; a.GesendetAm = new DateTime(2017, 4, 1, 9, 0, 0); });
            Auftrag wartet = Job(Status.Fertig, Unterfallart.Umsatzsteuervoranmeldung, "a", a => { a.ArchivStatus = Auftrag.ArchivStatusEnum.InArchivSenden; a.Transferticket = "tt25"; a.AuftragDetail.PdfDaten = "%PDF-1.4 wartet"; });
            Fresh(gewSt, ust, ustSpäter, gewerblich, mitESt, eSt, schonErledigt, wartet);
            // The key is the person id and the send time joined by a comma, the time formatted by
            // the current culture, as the list file holds it.
            string key(Auftrag a) => $"{a.PersonId},{a.GesendetAm}";
            // schonErledigt is already listed before the run.
            Write(Path.Combine(protokolle, "KorrekturGewerbeElsterPersonen.txt"), key(schonErledigt) + Environment.NewLine);
            // The login id is set to 0 before the start; after the run it reads 1.
            new BSGlobalClass().BS_plMitIdLogin = 0;
            using (TestHost h = Start())
            {
                // Waits up to 30 s for the finished marker and the waiting job's archive status 2.
                // The lock marker must then vanish within 5 s.
                Assert.True(Warte(() => File.Exists(Path.Combine(protokolle, "KorrekturGewerbeElsterFinished.txt")) && Feld(wartet.Id, "ArchivStatus") == "2"));
                Assert.True(Warte(() => !File.Exists(Path.Combine(protokolle, "KorrekturGewerbeElsterLocked.txt")), 5));
            }
            // Persons 11 and 12 are deactivated, in that order.
            Assert.Equal(new[] { "11", "12" }, File.ReadAllLines(Portal("Deaktivierungen.txt")).Select(l => l.Split(';')[0]));
            Assert.Equal(new[] { "Gestartet", "Beendet" }, File.ReadAllLines(Portal("Reorganisation.txt")).Select(l => l.Split(';')[1]));
            // The list keeps its earlier line and gains gewSt, ust and gewerblich. ustSpäter,
            // mitESt and eSt are not added.
            Assert.Equal(new[] { key(schonErledigt), key(gewSt), key(ust), key(gewerblich) }, File.ReadAllLines(Path.Combine(protokolle, "KorrekturGewerbeElsterPersonen.txt")));
            Assert.Contains("Korrekturlauf USt wurde am", File.ReadAllText(Path.Combine(protokolle, "KorrekturGewerbeElsterLog.txt")));
            // The single archive folder holds the waiting job, keyed P1_tt25.pdf.
            Assert.Equal("P1_tt25.pdf", Path.GetFileName(XElement.Load(Path.Combine(Directory.GetDirectories(Settings.ArchivRoot).Single(), "Index.xml")).Attribute("Key").Value));
            Assert.Equal(1, new BSGlobalClass().BS_plMitIdLogin);

            // A finished run never repeats; a lock (another workstation running) stops it too.
            foreach (string marker in new[] { "KorrekturGewerbeElsterFinished.txt", "KorrekturGewerbeElsterLocked.txt" })
            {
                // Each round removes the finished marker and then writes the marker under test.
                // The first round thus restores Finished, and the second has Locked with no
                // Finished file.
                File.Delete(Path.Combine(protokolle, "KorrekturGewerbeElsterFinished.txt"));
                Write(Path.Combine(protokolle, marker), "x");
                using (TestHost h = Start(fresh: false))
                {
                    // The host runs for seven seconds. Afterwards no deactivation line has been
                    // added and the marker is still there.
                    Thread.Sleep(7000);
                }
                Assert.Equal(2, File.ReadAllLines(Portal("Deaktivierungen.txt")).Length);
                Assert.True(File.Exists(Path.Combine(protokolle, marker)));
            }
        }
    }
}
