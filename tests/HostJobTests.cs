/*
 * Drives the list inside a started host through TestHost. Fresh seeds the database, and Start
 * opens the host with the given options. Ui runs a delegate on the UI thread and returns its
 * result. Answer sets how the next dialog is handled before the command that shows it runs, and
 * Dialogs collects the texts shown. Starting with the second argument false keeps the state left
 * by the previous start, which is how stored view and document settings are checked. Commands are
 * run by name through Execute or read through the session's placed items, and rows are compared by
 * job id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Host;
using Xunit;
using static Elrovia.Elster.Tests.TestHost;
using Grid = System.Windows.Forms.DataGridView;

namespace Elrovia.Elster.Tests
{
    /// <summary>
    /// The jobs of the host's part: open, refresh, view configuration, print, document properties, double-click,
    /// connection state, export, help and the commands per active row.
    /// </summary>
    public class HostJobTests
    {
        /// <summary>
        /// Applies the change to the same instance and returns it, so a job can be built and
        /// adjusted inside one expression.
        /// </summary>
        private static Auftrag With(Auftrag job, Action<Auftrag> change)
        {
            change(job);
            return job;
        }

        private static List<int> Ids(IEnumerable<Basis.Windows.Forms.Browser.DataGridRow> rows)
        {
            // The ids are sorted ascending, so assertions compare which jobs are shown, not the
            // grid's order. The rows are read on the UI thread because they belong to a control.
            return Ui(() => rows.Select(r => ((Auftrag)r.ListObject).Id).OrderBy(i => i).ToList());
        }

        private static Grid Inner(TestHost h)
        {
            // Takes the first DataGridView that All yields under the list grid; column captions,
            // widths and cell styles are checked on it.
            return Ui(() => All(h.Grid).OfType<Grid>().First());
        }

        /// <summary>
        /// Distinct().Single() throws when the placed items disagree, so a mismatch fails the test
        /// instead of one item's state being taken.
        /// </summary>
        private static bool Enabled(TestHost h, string command)
        {
            // Every item placed for the command (toolbar, Bearbeiten menu, context menu) shows the same state.
            return Ui(() => h.Session.Items(command).Select(i => i.Enabled).Distinct().Single());
        }

        [Fact]
        public void OpensTheListOfTheContext()
        {
            // sent gets a send time and a finished archive status, and it shares open's default
            // tax number.
            Auftrag open = Job(Status.InArbeit), sent = With(Job(Status.Gesendet), j => { j.GesendetAm = new DateTime(2025, 1, 5, 9, 0, 0); j.ArchivStatus = Auftrag.ArchivStatusEnum.Done; });
            Auftrag other = Job(Status.Gesendet, steuernummer: "2"), test = With(Job(Status.Versendefehler, steuernummer: "3"), j => j.Testfall = true);
            // Two more jobs are seeded that must not show: one of office 2 and one of year 2023,
            // while the host is opened for 2024.
            Fresh(open, sent, other, test, With(Job(Status.InArbeit, steuernummer: "4"), j => j.KanzleiId = 2), With(Job(Status.InArbeit, steuernummer: "5"), j => j.Jahr = 2023));
            using (TestHost h = Start(new HostStartOptions { Jahr = 2024 }))
            {
                // Waits up to 5 s until the status text reads the online title before any row is
                // looked at.
                Assert.True(WaitFor(() => h.Session.StatusText == "Elster-Auftragsliste (Online)"));
                // The top level holds open, other (tax number 2) and test (tax number 3). sent,
                // which has open's tax number, sits as the only row of open's single child band.
                Assert.Equal(new[] { open.Id, other.Id, test.Id }, Ids(h.Grid.Rows));
                Assert.Equal(new[] { sent.Id }, Ids(h.Row(open.Id).ChildBands.Single().Rows));
                // Assert.Same: the row's archive status image is the very Done icon instance from
                // the resources, not an equal copy.
                Assert.Same(Elrovia.Lists.Resources.Icons.ArchivStatusDone, Ui(() => ((Auftrag)h.Row(sent.Id).ListObject).ArchivStatusImage));
                Grid grid = Inner(h);
                Ui(() =>
                {
                    Assert.Equal("Gesendet am", grid.Columns["GesendetAm"].HeaderText);
                    // The view gives GesendetAm the caption "Gesendet am" and a width of 130.
                    // PersonId and HistoryObjects are columns of the grid but hidden.
                    Assert.Equal(130, grid.Columns["GesendetAm"].Width);
                    Assert.False(grid.Columns["PersonId"].Visible);
                    Assert.False(grid.Columns["HistoryObjects"].Visible);
                    DataGridViewRow first = grid.Rows[0], testRow = grid.Rows.Cast<DataGridViewRow>().Last();
                    Assert.Equal("Umsatzsteuer-Voranmeldung", first.Cells["Fallart"].Value);
                    // Colours are compared as ARGB integers because Color equality also compares
                    // how a colour was named. A named colour and one built from the same ARGB
                    // value would otherwise differ.
                    Assert.Equal(Color(System.Drawing.Color.LightYellow), Color(first.Cells["StatusObject"].Style.BackColor));
                    System.Drawing.Color grey = testRow.DefaultCellStyle.BackColor;
                    // Any grey passes: all three channels are equal and below 255, which excludes
                    // white.
                    Assert.True(grey.R == grey.G && grey.G == grey.B && grey.R < 255, grey.ToString());
                    // A send error is coloured as a failure, not green like a released job.
                    Assert.Equal(Color(System.Drawing.Color.LightPink), Color(testRow.Cells["StatusObject"].Style.BackColor));
                    // After loading, the first top-level job is the active row.
                    Assert.Equal(open.Id, ((Auftrag)h.Grid.ActiveRow.ListObject).Id);
                });
            }
        }

        /// <summary>
        /// Waits up to 5 s for the condition (checked on the UI thread).
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            // 100 rounds of 50 ms give the 5 s. The condition is checked once more after the loop,
            // so the result shows the last state, also on time-out.
            for (int i = 0; i < 100 && !Ui(condition); i++)
            {
                Thread.Sleep(50);
            }
            return Ui(condition);
        }

        private static int Color(System.Drawing.Color color)
        {
            return color.ToArgb();
        }

        [Fact]
        public void FileTypesPartnersAndTheAspRule()
        {
            // The chained assignment sets both office and person to 5, the client's own jobs.
            Action<Auftrag> own = j => j.KanzleiId = j.PersonId = 5;
            Auftrag ebilanz = With(Job(Status.InArbeit, Unterfallart.Unterfallart_EBilanz), own), ustva = With(Job(Status.InArbeit, steuernummer: "2"), own);
            Auftrag partner = With(Job(Status.InArbeit, steuernummer: "4"), j => { j.MitarbeiterId = 7; j.KanzleiId = 9; j.PersonId = 20; });
            Auftrag stranger = With(Job(Status.InArbeit, steuernummer: "5"), j => { j.KanzleiId = 9; j.PersonId = 30; });
            Fresh(ebilanz, ustva, With(Job(Status.InArbeit, Unterfallart.Unterfallart_EBilanz, "3"), j => j.KanzleiId = j.PersonId = 6), partner, stranger);
            // flZustPartner names a person's partner: person 20's partner is 5, person 30's is 2,
            // and person 5 has none.
            Sql("INSERT INTO Person_v4 (Ps_Id, flZustPartner) VALUES (5, NULL), (20, 5), (30, 2)");
            // ASP client's file (ASP employee): the person's jobs of the ASP tax types, by default E-Bilanz (6998).
            using (TestHost h = Start(new HostStartOptions { Aktentyp = 2, PersonId = 5 }, false))
            {
                // Only the E-Bilanz job of person 5 shows. The UStVA of the same person is left
                // out by the tax type, which is stored as 6998.
                Assert.Equal(new[] { ebilanz.Id }, Ids(h.Grid.Rows));
                Assert.Equal(6998, Ui(() => h.WorkItem.Properties.GetProperty<int>("TaxType").Value));
            }
            // With Aktentyp 3 and MitId 7, only partner shows; it is the one job with
            // MitarbeiterId 7.
            using (TestHost h = Start(new HostStartOptions { Aktentyp = 3, MitId = 7 }, false))
            {
                Assert.Equal(new[] { partner.Id }, Ids(h.Grid.Rows));
            }
            // Central file: the jobs whose office is not the person.
            using (TestHost h = Start(new HostStartOptions { Aktentyp = 4 }, false))
            {
                // partner and stranger have office 9 and person 20 or 30. Every other job has its
                // office equal to its person and is left out.
                Assert.Equal(new[] { partner.Id, stranger.Id }, Ids(h.Grid.Rows));
            }
            // Office file of a client of type 4: its own and its partners' jobs (SQL over Person_v4).
            var options = new HostStartOptions { PersonId = 5 };
            // The cache is made before Start, so the client type can be set to 4 in it.
            options.Cache = options.CreateCache();
            options.Cache.Clients.Client.Mandantentyp = 4;
            using (TestHost h = Start(options, false))
            {
                // Person 5's two jobs plus partner, whose person 20 has partner 5. stranger
                // (partner 2) and the job of person 6 stay out.
                Assert.Equal(new[] { ebilanz.Id, ustva.Id, partner.Id }, Ids(h.Grid.Rows));
            }
        }

        [Fact]
        public void RefreshReloadsTheList()
        {
            Auftrag kept = Job(Status.InArbeit), gone = Job(Status.InArbeit, steuernummer: "2");
            Fresh(kept, gone);
            using (TestHost h = Start())
            {
                // The database is changed behind the open list: one job is added, one deleted and
                // one set to status 4. The list must show all three changes after Refresh.
                Auftrag added = Job(Status.InArbeit, steuernummer: "3");
                Insert(added);
                Sql("DELETE FROM ElsterAuftrag WHERE Id = @p0", gone.Id);
                Sql("UPDATE ElsterAuftrag SET Status = 4 WHERE Id = @p0", kept.Id);
                Assert.True(h.Execute("Refresh"));
                Assert.Equal(new[] { kept.Id, added.Id }, Ids(h.Grid.Rows));
                // The refreshed row object is read anew: the stored value 4 comes back as
                // NichtGesendet.
                Assert.Equal(Status.NichtGesendet, Ui(() => ((Auftrag)h.Row(kept.Id).ListObject).Status));
            }
        }

        [Fact]
        public void ViewConfigurationIsKeptInTheDocumentProperties()
        {
            Fresh(Job(Status.InArbeit));
            using (TestHost h = Start())
            {
                // Exactly one item for the command is placed in the View area.
                Assert.Single(Ui(() => h.Session.Items("Ansichtskonfiguration", "View")));
                // The handler is registered before Execute. It unchecks the entry by its caption
                // "Gesendet am" and confirms with OK.
                Answer(f =>
                {
                    var list = All(f).OfType<CheckedListBox>().Single();
                    list.SetItemChecked(list.Items.IndexOf("Gesendet am"), false);
                    Click("OK")(f);
                });
                Assert.True(h.Execute("Ansichtskonfiguration"));
                Assert.False(Ui(() => Inner(h).Columns["GesendetAm"].Visible));
            }
            // A second start without fresh data shows the column still hidden, so the choice was
            // stored; Standardansicht then brings it back.
            using (TestHost h = Start(null, false))
            {
                Assert.False(Ui(() => Inner(h).Columns["GesendetAm"].Visible));
                Assert.True(h.Execute("Standardansicht"));
                Assert.True(Ui(() => Inner(h).Columns["GesendetAm"].Visible));
            }
        }

        [Fact]
        public void PrintShowsTheVisibleRowsAndTheHeader()
        {
            Fresh(With(Job(Status.InArbeit), j => j.Kurzname = "Alpha"), With(Job(Status.InArbeit, steuernummer: "2"), j => j.Kurzname = "Beta"));
            using (TestHost h = Start())
            {
                // The handler reads the page text from the preview's single TextBox and closes the
                // form, which lets ShowPrintPreview return.
                Func<string> print = () =>
                {
                    string page = null;
                    Answer(f =>
                    {
                        page = All(f).OfType<TextBox>().Single().Text;
                        f.Close();
                    });
                    Ui(() => h.Session.ShowPrintPreview());
                    return page;
                };
                string all = print();
                // The expected texts are the header lines and one data row whose cells are joined
                // by " | ": short name, number, status text and case type.
                foreach (string text in new[] { "Elster Versendeliste", "MitarbeiterName: Mitarbeiter 1", "MandantName: Mandant 1", "KanzleiName: Kanzlei 1",
                    "MandantNr: 1", "MandantAdresse: Mandant 1, Hauptstraße 1", "Alpha | 10001 | Angelegt | Umsatzsteuer-Voranmeldung", "Beta" })
                {
                    Assert.Contains(text, all);
                }
                // Rows the filter row hides are not printed.
                Ui(() => All(h.Grid).OfType<TextBox>().Single(t => t.Name == "Filter").Text = "alpha");
                // The filter text "alpha" is lower case, yet "Alpha" is kept, so the filter
                // ignores case.
                string filtered = print();
                Assert.Contains("Alpha", filtered);
                Assert.DoesNotContain("Beta", filtered);
            }
        }

        [Fact]
        public void DocumentPropertiesFilterTheListAndAreKept()
        {
            Auftrag notice = Job(Status.Bestaetigt, steuernummer: "3");
            Fresh(Job(Status.InArbeit), Job(Status.Gesendet, steuernummer: "2"), notice);
            using (TestHost h = Start())
            {
                // Status 0 is the starting value and shows all three jobs.
                Assert.Equal(0, Ui(() => h.WorkItem.Properties.GetProperty<int>("Status").Value));
                Assert.Equal(3, Ui(() => h.Grid.Rows.Count));
                Answer(f =>
                {
                    // The status is chosen through SelectedValue with the integer of Bestaetigt.
                    // OK stores it, and the list is filtered to notice.
                    All(f).OfType<ComboBox>().Single(c => c.Name == "cboStatus").SelectedValue = (int)Status.Bestaetigt;
                    Click("OK")(f);
                });
                Assert.Equal(DialogResult.OK, Ui(() => h.Session.ShowProperties()));
                Assert.Equal(new[] { notice.Id }, Ids(h.Grid.Rows));
            }
            // After a restart without fresh data, the stored filter still shows only notice.
            using (TestHost h = Start(null, false))
            {
                Assert.Equal(new[] { notice.Id }, Ids(h.Grid.Rows));
                // Cancel changes nothing.
                Answer(f =>
                {
                    All(f).OfType<ComboBox>().Single(c => c.Name == "cboStatus").SelectedValue = (int)Status.NichtAngefordert;
                    Click("Abbrechen")(f);
                });
                Assert.Equal(DialogResult.Cancel, Ui(() => h.Session.ShowProperties()));
                Assert.Equal(new[] { notice.Id }, Ids(h.Grid.Rows));
            }
        }

        /// <summary>
        /// The tax types offered depend on setup and ASP; a stored value the page does not offer (status 0 = all, or the
        /// tax type 0 that the standalone list lacks) is kept when only the other box is changed.
        /// </summary>
        [Theory]
        [InlineData(2, "Asp", 3, "cboTaxType", 6999, 0)]
        [InlineData(1, "Standalone", 9, "cboStatus", 0, 6)]
        public void TaxTypesOfferedBySetupAndAsp(int aktentyp, string setup, int count, string box, int taxType, int status)
        {
            // The setup name is parsed into the SetupType enum, so the InlineData must use its
            // member names. In the Asp row (Aktentyp 2), 3 tax types are offered, 6999 is chosen
            // and status stays 0. In the Standalone row (Aktentyp 1), 9 are offered, status 6 is
            // chosen and tax type stays 0.
            using (TestHost h = Start(new HostStartOptions { Aktentyp = aktentyp, SetupType = (Basis.Tools.SetupType)Enum.Parse(typeof(Basis.Tools.SetupType), setup) }))
            {
                int offered = 0;
                Answer(f =>
                {
                    // The count is taken from the tax type box before anything is changed,
                    // whichever box the row changes.
                    offered = All(f).OfType<ComboBox>().Single(c => c.Name == "cboTaxType").Items.Count;
                    All(f).OfType<ComboBox>().Single(c => c.Name == box).SelectedValue = box == "cboStatus" ? status : taxType;
                    Click("OK")(f);
                });
                Assert.Equal(DialogResult.OK, Ui(() => h.Session.ShowProperties()));
                Assert.Equal(count, offered);
                Assert.Equal((taxType, status), Ui(() => (h.WorkItem.Properties.GetProperty<int>("TaxType").Value, h.WorkItem.Properties.GetProperty<int>("Status").Value)));
            }
        }

        [Fact]
        public void DoubleClickNeedsTheAccessRight()
        {
            // The dispatch by status is in ControllerJobTests.DoubleClickByStatus; without the access right nothing opens.
            Fresh(With(Job(Status.Fertig), j => j.AuftragDetail.PdfDaten = "%PDF-1.4"));
            var options = new HostStartOptions();
            options.FehlendeRechte.Add(1);
            using (TestHost h = Start(options, false))
            {
                Ui(() => h.Session.DoubleClick(h.Grid.Rows.Single()));
                // Neither a protocol view form nor any dialog appears after the double-click.
                Assert.Empty(Ui(() => Application.OpenForms.OfType<Versendeliste.ProtocolView.ProtocolView>().ToList()));
                Assert.Empty(Dialogs);
            }
        }

        [Fact]
        public void NetworkChangeUpdatesStatusAndCommands()
        {
            Fresh(Job(Status.InArbeit));
            using (TestHost h = Start())
            {
                // The first check of the connection is over.
                Assert.True(WaitFor(() => h.Session.StatusText.EndsWith("(Online)")));
                // Recording starts only after this pause, and seen must then hold exactly the two
                // changes caused below.
                Thread.Sleep(500);
                var seen = new List<string>();
                // Each text change of the first status strip item records the status text and
                // whether Send, placed in the Smartpart area, is enabled.
                Ui(() => All(h.Session.Shell).OfType<StatusStrip>().Single().Items[0].TextChanged += (s, e) =>
                    seen.Add(h.Session.StatusText + " " + h.Session.Items("Send", "Smartpart").Single().Enabled));
                // The operating system's "network address changed" event.
                object source = typeof(NetworkChange).GetField("networkChange", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                // Reflection reads NetworkChange's private static networkChange object and its
                // private AddressChanged delegate. Invoking the delegate runs every handler
                // registered for an address change.
                var changed = (NetworkAddressChangedEventHandler)source.GetType().GetField("AddressChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(source);
                changed(null, EventArgs.Empty);
                // Exactly two changes: while the connection is checked Send is off, and once the
                // list is online again Send is on.
                Assert.True(WaitFor(() => seen.Count == 2));
                Assert.Equal(new[] { "Elster-Auftragsliste (Prüfe Verbindung…) False", "Elster-Auftragsliste (Online) True" }, Ui(() => seen.ToList()));
            }
        }

        [Fact]
        public void ExportWritesTheVisibleRows()
        {
            Fresh(With(Job(Status.InArbeit), j => j.Kurzname = "Alpha"), With(Job(Status.Gesendet), j => j.GesendetAm = DateTime.Now));
            using (TestHost h = Start())
            {
                Assert.Single(Ui(() => h.Session.Items("Export", "Smartpart")));
                // SaveAs answers the save dialog with this path before Export runs.
                string file = Path.Combine(DataPath, "export.txt");
                Answer(SaveAs(file));
                Assert.True(h.Execute("Export"));
                string[] lines = File.ReadAllLines(file);
                // One header line plus one line per visible row. The header uses column captions,
                // so "Gesendet am" appears and the hidden PersonId does not.
                Assert.Equal(3, lines.Length);
                Assert.Contains("Gesendet am", lines[0]);
                Assert.DoesNotContain("PersonId", lines[0]);
                Assert.Contains("Angelegt", lines[1]);
                Assert.Contains("Gesendet", lines[2]);
            }
        }

        [Fact]
        public void F1ShowsTopic573OfFibuChm()
        {
            using (TestHost h = Start())
            {
                // These start values are replaced inside the UI delegate; the tuple is filled on
                // the UI thread and asserted outside it.
                HelpNavigator command = 0;
                string topic = null, url = null;
                bool parent = false;
                Answer(Reply(DialogResult.OK));
                Ui(() =>
                {
                    // ShowHelp returns the help request: navigator TopicId, topic 573, fibu.chm
                    // under the configured help path, and ElsterView as parent. A dialog that
                    // names the file is answered with OK.
                    var help = h.Session.ShowHelp();
                    (command, topic, url, parent) = (help.Command, help.Parameter, help.Url, help.ParentControl is Versendeliste.ElsterView.ElsterView);
                });
                Assert.Equal(HelpNavigator.TopicId, command);
                Assert.Equal("573", topic);
                Assert.Equal(Path.Combine(new ElroviaSettings().HelpPath, "fibu.chm"), url);
                Assert.True(parent);
                Assert.Contains(Dialogs, d => d.Contains(url));
            }
        }

        [Fact]
        public void CommandsFollowTheActiveRow()
        {
            // Set for the whole test and cleared in finally, so later tests in the same process do
            // not see it.
            Environment.SetEnvironmentVariable("ELROVIA_ARCHIV_CONNECTED", "1");
            try
            {
                Auftrag open = With(Job(Status.InArbeit), j => { j.AnzahlAnlagen = 2; j.AuftragDetail.PdfDaten = "x"; });
                Auftrag sent = With(Job(Status.Fertig, steuernummer: "2"), j => j.GesendetAm = DateTime.Now.AddDays(-10));
                Auftrag locked = With(Job(Status.InArbeit, Unterfallart.Vollmacht, "4"), j => j.VersandGesperrt = true);
                Fresh(open, sent, locked);
                // Twelve command names. The states string has one digit per name in this order, 1
                // for enabled.
                string[] names = { "Send", "Delete", "Elster.List.Einstellungen", "Elster.List.Preview", "Elster.List.Protocol", "Elster.List.ServerAnswer",
                    "Elster.List.EricRueckantwort", "Elster.List.ProtocolsSonstige", "Elster.List.XmlAnzeigen", "AnArchivSenden", "AnlagenAnzeigen", "OneClick" };
                Func<TestHost, Auftrag[], string> states = (h, rows) =>
                {
                    Ui(() => h.Session.Select(rows.Select(r => h.Row(r.Id)).ToArray()));
                    return string.Concat(names.Select(n => Enabled(h, n) ? "1" : "0"));
                };
                // With both open and sent selected, "100000000000" leaves only Send enabled.
                using (TestHost h = Start(null, false))
                {
                    // Decoding "111100001011" for the open job with two attachments: Send, Delete,
                    // Einstellungen, Preview, XmlAnzeigen, AnlagenAnzeigen and OneClick are on.
                    // The protocol views and AnArchivSenden are off.
                    Assert.Equal("111100001011", states(h, new[] { open }));
                    // For the finished job sent ten days ago, Send, Preview, ProtocolsSonstige,
                    // AnlagenAnzeigen and OneClick are off. Delete, Einstellungen, the protocol,
                    // server answer and ERiC reply views, XML and the archive are on.
                    Assert.Equal("011011101100", states(h, new[] { sent }));
                    // The locked power of attorney job has Send off although it is in progress.
                    // Delete, Einstellungen, Preview, ProtocolsSonstige, XML and attachments are
                    // on.
                    Assert.Equal("011100011010", states(h, new[] { locked }));
                    // Two rows: nothing that needs one row.
                    Assert.Equal("100000000000", states(h, new[] { open, sent }));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("ELROVIA_ARCHIV_CONNECTED", null);
            }
        }
    }
}
