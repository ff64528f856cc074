// Test helpers: a fresh test database, the program started as example/Program.cs starts it, answers to modal dialogs.
//
//   TestHost.Fresh(jobs…)       empties the test database and the data folder, then inserts the jobs (EF, with AuftragDetail);
//                               Start does it by itself when the test did not call Fresh (only Start uses up a Fresh).
//   TestHost.Job(status, …)     a job of the default context (office 1, employee 1, 2024) to insert.
//   TestHost.Insert(jobs…)      inserts jobs; TestHost.Sql(sql, args…) runs MariaDB SQL (@p0, @p1 … = args) on the test database.
//   TestHost.Start(options, fresh: true) → TestHost (IDisposable): HostApplication.Start<WorkItem> on the UI thread.
//     h.Session / h.WorkItem / h.Grid   the host session, the real work item, the list grid (touch them inside Ui only)
//     TestHost.Ui(() => …)              runs code on the UI thread and returns its result (60 s limit)
//     h.Execute(name)                   runs a command as a click on its button (false: disabled)
//     h.Row(id)                         the grid row of the job with this id (parents and history rows)
//     h.Dispose()                       closes the shell (the work item is torn down) and any other window;
//                                       throws if the UI thread had an unhandled exception
//   TestHost.Answer(answers…)   answers the next modal dialogs (message boxes too), one each, in order:
//                               TestHost.Reply(DialogResult), Click("Ja"), Type("text"), SaveAs(path) or any Action<Form>.
//                               An unanswered dialog is cancelled. TestHost.Dialogs: "caption: text" of each dialog seen.
//   TestHost.DataPath, TestHost.ConnectionString: the settings the program runs with.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Basis.Windows.Forms.Browser;
using Elrovia.Elster.Versendeliste;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Host;
using Elrovia.Stubs.SqlServer;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: Elrovia.Elster.Tests.TestHost.NewTest]

namespace Elrovia.Elster.Tests
{
    public sealed class TestHost : IDisposable
    {
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "elster-tests-" + Process.GetCurrentProcess().Id, "Daten");
        private static readonly string DbPrefix = (Environment.GetEnvironmentVariable("ELROVIA_TEST_DB") ?? "elster_test") + "_";
        private static readonly string DbName = DbPrefix + Process.GetCurrentProcess().Id;
        public static readonly string ConnectionString;
        private static readonly Queue<Action<Form>> Answers = new Queue<Action<Form>>();
        private static readonly List<Exception> Errors = new List<Exception>();
        private static readonly HashSet<Form> Seen = new HashSet<Form>();
        private static Control _Invoker;
        private static bool _Fresh;

        static TestHost()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            ConnectionString = $"Data Source=127.0.0.1,{port};Initial Catalog={DbName};User ID=elster;Password=elster";
            Environment.SetEnvironmentVariable("ELROVIA_CONNECTIONSTRING", ConnectionString);
            Environment.SetEnvironmentVariable("ELROVIA_DATAPATH", DataPath);
            foreach (string name in new[] { "ELSTERLOGPATH", "HELPPATH", "PORTALROOT", "ARCHIVROOT", "SETUPTYPE" })
            {
                Environment.SetEnvironmentVariable("ELROVIA_" + name, null);
            }
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "src", "Database", "create-database.sh")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            var create = Process.Start(new ProcessStartInfo("bash", $"\"{dir}/src/Database/create-database.sh\" --fresh")
            {
                UseShellExecute = false,
                Environment = { ["ELROVIA_DB_NAME"] = DbName }
            });
            create.WaitForExit();
            // Test databases of runs that ended without dropping theirs.
            foreach (string db in Sql("SHOW DATABASES", null, "").Where(d => d.StartsWith(DbPrefix) && !Directory.Exists("/proc/" + d.Substring(DbPrefix.Length))))
            {
                Sql($"DROP DATABASE `{db}`", null, "");
            }
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                Sql($"DROP DATABASE IF EXISTS `{DbName}`", null, "");
                if (Directory.Exists(DataPath))
                {
                    Directory.Delete(Path.GetDirectoryName(DataPath), true);
                }
            };
            TdsServer.Start(ConnectionString);
        }

        /// <summary>
        /// Before each test: a Fresh of an earlier test that never called Start does not count, nor do its dialogs.
        /// </summary>
        internal sealed class NewTestAttribute : Xunit.Sdk.BeforeAfterTestAttribute
        {
            public override void Before(MethodInfo methodUnderTest)
            {
                _Fresh = false;
                Dialogs.Clear();
            }
        }

        private TestHost(HostSession session)
        {
            Session = session;
        }

        public static List<string> Dialogs { get; } = new List<string>();

        public HostSession Session { get; }

        public WorkItem WorkItem => (WorkItem)Session.WorkItem;

        public Basis.Windows.Forms.Browser.DataGridView Grid => Session.Grid;

        public static TestHost Start(HostStartOptions options = null, bool fresh = true)
        {
            if (fresh && !_Fresh)
            {
                Fresh();
            }
            _Fresh = false;
            return new TestHost(Ui(() => HostApplication.Start<WorkItem>(options ?? new HostStartOptions())));
        }

        public static void Fresh(params Auftrag[] jobs)
        {
            foreach (string table in Sql("SELECT table_name FROM information_schema.tables WHERE table_schema = DATABASE() AND table_type = 'BASE TABLE'"))
            {
                Sql($"DELETE FROM `{table}`");
            }
            if (Directory.Exists(DataPath))
            {
                Directory.Delete(DataPath, true);
            }
            Directory.CreateDirectory(DataPath);
            Insert(jobs);
            _Fresh = true;
        }

        public static Auftrag Job(Status status, Unterfallart fallart = Unterfallart.Umsatzsteuervoranmeldung, string steuernummer = "123/456/78901")
        {
            return new Auftrag
            {
                Status = status, Fallart = fallart, PersonId = 1, KanzleiId = 1, MitarbeiterId = 1, Jahr = 2024, Zeitraum = SequenceTypes.Januar,
                Steuernummer = steuernummer, Anlagennummer = 1, BearbeitetAm = DateTime.Now, Nummer = "10001", Kurzname = "Mandant 1",
                AuftragDetail = new AuftragDetail { ElsterXml = "<Elster/>" }
            };
        }

        public static void Insert(params Auftrag[] jobs)
        {
            using (var db = new ElsterContext(ConnectionString))
            {
                foreach (Auftrag job in jobs)
                {
                    job.AuftragDetail = job.AuftragDetail ?? new AuftragDetail();
                    db.Aufträge.Add(job);
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Runs MariaDB SQL on the test database; returns the first column of each row.
        /// </summary>
        public static List<string> Sql(string sql, params object[] args)
        {
            return Sql(sql, args, DbName);
        }

        private static List<string> Sql(string sql, object[] args, string database)
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = Environment.GetEnvironmentVariable("ELROVIA_MARIADB_HOST") ?? "127.0.0.1",
                Port = uint.Parse(Environment.GetEnvironmentVariable("ELROVIA_MARIADB_PORT") ?? "3306"),
                UserID = "elster", Password = "elster", Database = database
            };
            using (var connection = new MySqlConnection(builder.ConnectionString))
            using (var command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < (args?.Length ?? 0); i++)
                {
                    command.Parameters.AddWithValue("@p" + i, args[i]);
                }
                var result = new List<string>();
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(reader.IsDBNull(0) ? null : Convert.ToString(reader.GetValue(0)));
                    }
                }
                return result;
            }
        }

        public static T Ui<T>(Func<T> action)
        {
            lock (Errors)
            {
                if (_Invoker == null)
                {
                    var ready = new ManualResetEventSlim();
                    var thread = new Thread(() =>
                    {
                        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                        Application.ThreadException += (s, e) => Errors.Add(e.Exception);
                        _Invoker = new Control();
                        _ = _Invoker.Handle;
                        var timer = new System.Windows.Forms.Timer { Interval = 50 };
                        timer.Tick += (s, e) => AnswerDialog();
                        timer.Start();
                        ready.Set();
                        Application.Run();
                    }) { IsBackground = true, Name = "UI" };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    ready.Wait();
                }
            }
            if (!_Invoker.InvokeRequired)
            {
                return action();
            }
            IAsyncResult call = _Invoker.BeginInvoke(action);
            if (!call.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60)))
            {
                Process.Start("kill", "-QUIT " + Process.GetCurrentProcess().Id).WaitForExit(); // Mono prints every thread's stack
                throw new TimeoutException("UI thread busy: " + string.Join(" / ", Dialogs));
            }
            return (T)_Invoker.EndInvoke(call);
        }

        public static void Ui(Action action)
        {
            Ui(() => { action(); return 0; });
        }

        public bool Execute(string command)
        {
            return Ui(() => Session.Execute(command));
        }

        public DataGridRow Row(int id)
        {
            return Ui(() => Flat(Grid.Rows).FirstOrDefault(r => ((Auftrag)r.ListObject).Id == id));
        }

        public static IEnumerable<DataGridRow> Flat(IEnumerable<DataGridRow> rows)
        {
            return rows.SelectMany(r => new[] { r }.Concat(r.ChildBands.SelectMany(b => Flat(b.Rows))));
        }

        public static void Answer(params Action<Form>[] answers)
        {
            lock (Answers)
            {
                answers.ToList().ForEach(Answers.Enqueue);
            }
        }

        public static Action<Form> Reply(DialogResult result)
        {
            return form => form.DialogResult = result;
        }

        public static Action<Form> Click(string text)
        {
            return form => All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
        }

        /// <summary>
        /// Types the text into the dialog's first text box and confirms.
        /// </summary>
        public static Action<Form> Type(string text)
        {
            return form =>
            {
                All(form).OfType<TextBox>().First().Text = text;
                form.DialogResult = DialogResult.OK;
            };
        }

        /// <summary>
        /// Saves in a file dialog under this path.
        /// </summary>
        public static Action<Form> SaveAs(string path)
        {
            return form =>
            {
                All(form).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Click("Save")(form);
            };
        }

        public static IEnumerable<Control> All(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static void AnswerDialog()
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && f.IsHandleCreated && !Seen.Contains(f));
            if (form == null)
            {
                return;
            }
            Seen.Add(form);
            form.FormClosed += (s, e) => Seen.Remove(form);
            string text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string;
            Action<Form> answer;
            lock (Answers)
            {
                answer = Answers.Count > 0 ? Answers.Dequeue() : null;
            }
            Dialogs.Add(form.Text + ": " + (text ?? form.Name) + (answer == null ? " (unanswered)" : ""));
            form.BeginInvoke(new Action(() => (answer ?? Reply(DialogResult.Cancel))(form)));
        }

        public void Dispose()
        {
            Ui(() =>
            {
                Session.Close();
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.Close();
                }
            });
            lock (Answers)
            {
                Answers.Clear();
            }
            Dialogs.Clear();
            if (Errors.Count > 0)
            {
                var errors = new AggregateException(Errors);
                Errors.Clear();
                throw errors;
            }
        }
    }
}
