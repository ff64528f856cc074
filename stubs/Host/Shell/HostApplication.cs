// Stand-in for the host program's part in opening a list (the host is not here): settings, services, context, work item and shell.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Basis.DataLayer;
using Basis.Tools;
using Elrovia.Data.Cache;
using Elrovia.Data.Cache.DataObjects;
using Elrovia.Framework.Library;
using Elrovia.Framework.Library.Commands;
using Elrovia.Framework.Library.Services;
using Elrovia.Framework.Library.WorkItemProperties;
using Elrovia.Kernel;
using Elrovia.Kernel.Services;
using Elrovia.Print.Interfaces;
using Elrovia.Stubs.SqlServer;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.SmartParts;
using Grid = Basis.Windows.Forms.Browser.DataGridView;
using GridRow = Basis.Windows.Forms.Browser.DataGridRow;

namespace Elrovia.Host
{
    /// <summary>
    /// What the host opens the list with: the context of the file, the installation and the user's settings.
    /// </summary>
    public class HostStartOptions
    {
        /// <summary>
        /// File type (AktentypBasis: 1 office, 2 ASP client, 3 employee, 4 central; other values: every job).
        /// </summary>
        public int Aktentyp { get; set; } = AktentypBasis.Kanzlei;

        public int PersonId { get; set; } = 1;

        /// <summary>
        /// 0 = all years.
        /// </summary>
        public int Jahr { get; set; }

        public int MitId { get; set; } = 1;

        public int ZustKanzlei { get; set; } = 1;

        /// <summary>
        /// null: ELROVIA_SETUPTYPE, else Unternehmensprogramm.
        /// </summary>
        public SetupType? SetupType { get; set; }

        /// <summary>
        /// Single rights the user lacks (IUserRightsManagement: 1 access, 8 delete); all others are granted.
        /// </summary>
        public List<int> FehlendeRechte { get; } = new List<int>();

        /// <summary>
        /// The file's password (null: none), asked by the ERiC operator's password check.
        /// </summary>
        public string Passwort { get; set; }

        /// <summary>
        /// The file's cached data; null: made from the ids above (employee MitId, an ASP employee for Aktentyp 2).
        /// </summary>
        public DocumentCache Cache { get; set; }

        /// <summary>
        /// Reads "Name=Wert" arguments: Aktentyp, PersonId, Jahr, MitId, ZustKanzlei, Setup (a SetupType name),
        /// FehlendeRechte (e.g. 1,8), Passwort. Missing ones keep their defaults.
        /// </summary>
        public static HostStartOptions Parse(string[] args)
        {
            var options = new HostStartOptions();
            foreach (string arg in args)
            {
                string[] part = arg.TrimStart('-', '/').Split(new[] { '=', ':' }, 2);
                string value = part.Length > 1 ? part[1] : string.Empty;
                switch (part[0].ToLowerInvariant())
                {
                    case "aktentyp": options.Aktentyp = int.Parse(value); break;
                    case "personid": options.PersonId = int.Parse(value); break;
                    case "jahr": options.Jahr = int.Parse(value); break;
                    case "mitid": options.MitId = int.Parse(value); break;
                    case "zustkanzlei": options.ZustKanzlei = int.Parse(value); break;
                    case "setup": options.SetupType = (SetupType)Enum.Parse(typeof(SetupType), value, true); break;
                    case "fehlenderechte": options.FehlendeRechte.AddRange(value.Split(',').Select(int.Parse)); break;
                    case "passwort": options.Passwort = value; break;
                    default: throw new ArgumentException("Unbekanntes Argument: " + arg);
                }
            }
            return options;
        }

        public DocumentCache CreateCache()
        {
            var employee = new Employee { ID = MitId, LoginName = "ma" + MitId };
            employee.Type = Aktentyp == AktentypBasis.ASPMandant ? Employee.EmployeeTypes.Waechterlein : Employee.EmployeeTypes.Mitarbeiter;
            employee.PersonalData.FullName = "Mitarbeiter " + MitId;
            var client = new ClientData { Kurzname = "Mandant " + PersonId, Office = new OfficeData { ID = ZustKanzlei, Name = "Kanzlei " + ZustKanzlei } };
            client.PersonalData.FullName = "Mandant " + PersonId;
            client.PersonalData.Number = PersonId.ToString();
            client.Addresses.Add(new Address { AddressType = 102, FullName = "Mandant " + PersonId + ", Hauptstraße 1, 10115 Berlin" });
            var cache = new DocumentCache { Clients = new ClientCache { Client = client, Company = new CompanyData { Name = "Kanzlei " + ZustKanzlei } } };
            cache.Employees.Add(employee);
            cache.Employees.DefaultEmployee = employee;
            return cache;
        }
    }

    /// <summary>
    /// The calls the host makes on a list work item while it opens, shows and closes it.
    /// </summary>
    internal interface IHostedWorkItem
    {
        Control View { get; }

        ISmartPartInfo SmartPartInfo { get; }

        List<CommandHolder> CommandHolders { get; }

        PropertyContainer Properties { get; set; }

        void BuildUpCommands();

        void OnShown();

        HelpContext GetDefaultHelpContext();

        List<ISection> GetPrintData();

        void Refresh();
    }

    public static class HostApplication
    {
        /// <summary>
        /// Opens the list as the host does: starts the SQL Server replacement, creates the work item, its services and
        /// context, builds it up, places its commands and shows it in the shell window.
        /// </summary>
        public static HostSession Start<TWorkItem>(HostStartOptions options) where TWorkItem : ElroviaBaseWorkItem, new()
        {
            var settings = new ElroviaSettings();
            TdsServer.Start(settings.ConnectionString);
            // The installation's folders.
            Directory.CreateDirectory(Path.Combine(settings.DataPath(), "Protokolle"));
            Directory.CreateDirectory(settings.ElsterLogPath);
            // The host's Windows always has TEMP set.
            Environment.SetEnvironmentVariable("TEMP", Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath());
            ReweApplicationSettings.SetupTypeOverride = options.SetupType;
            Application.ThreadException -= ShowException;
            Application.ThreadException += ShowException;
            return new HostSession(new TWorkItem(), options, settings);
        }

        /// <summary>
        /// What .NET Framework does with an exception in an event handler: the exception dialog; "Abort" ends the
        /// program, "Ignore" goes on with the list (Mono, without a handler, ends the program at once).
        /// </summary>
        private static void ShowException(object sender, ThreadExceptionEventArgs e)
        {
            using (var dialog = new ThreadExceptionDialog(e.Exception))
            {
                if (dialog.ShowDialog() == DialogResult.Abort)
                {
                    Application.Exit();
                }
            }
        }
    }

    /// <summary>
    /// An opened list: its shell window, work item and what the host does with them.
    /// </summary>
    public class HostSession
    {
        private readonly IHostedWorkItem _Hosted;
        private readonly HostShell _Shell;
        private readonly PropertyLoaderService _Loader;
        private readonly XmlPropertySerializer _Serializer = new XmlPropertySerializer();
        private readonly string _PropertyKey;
        private bool _Closed;

        internal HostSession(ElroviaBaseWorkItem workItem, HostStartOptions options, ElroviaSettings settings)
        {
            WorkItem = workItem;
            Options = options;
            _Hosted = (IHostedWorkItem)workItem;
            _Loader = new PropertyLoaderService(Path.Combine(settings.DataPath(), "Eigenschaften"));
            _PropertyKey = $"Elsterliste_{options.Aktentyp}_{options.PersonId}_{options.MitId}";
            workItem.Cache = options.Cache ?? options.CreateCache();
            MasterDatas.RegisteredClients[options.PersonId] = workItem.Cache.Clients;

            _Shell = new HostShell(this, _Hosted.View, _Hosted.SmartPartInfo.Title);
            workItem.Services.Add(new Database());
            workItem.Services.Add(new DataContext(settings.ConnectionString));
            workItem.Services.Add<IUserRightsManagement>(new HostUserRights(options.FehlendeRechte));
            workItem.Services.Add<IStatusInformationService>(_Shell);
            workItem.Services.Add(_Loader);
            workItem.Services.Add<IPropertySerializer>(_Serializer);
            workItem.Services.Add(options);
            workItem.Items.Add(new ContextData
            {
                Aktentyp = options.Aktentyp,
                PersonId = options.PersonId,
                Jahr = options.Jahr,
                MitId = options.MitId,
                ZustKanzlei = options.ZustKanzlei
            }, "ContextInformation");

            workItem.OnBuiltUp(Guid.NewGuid().ToString());
            LoadProperties();
            _Hosted.BuildUpCommands();
            foreach (CommandHolder holder in _Hosted.CommandHolders)
            {
                foreach (string site in holder.Sites)
                {
                    if (workItem.UIExtensionSites.TryGetValue(site, out object target) && target is ToolCommandCollection commands)
                    {
                        commands.Add(holder, workItem.Commands);
                    }
                }
            }
            _Shell.Show();
            _Hosted.OnShown();
        }

        public ElroviaBaseWorkItem WorkItem { get; }

        public HostStartOptions Options { get; }

        public Form Shell
        {
            get { return _Shell; }
        }

        /// <summary>
        /// The text of the shell's status bar.
        /// </summary>
        public string StatusText
        {
            get { return _Shell.Status.Text; }
        }

        /// <summary>
        /// The first list grid of the view.
        /// </summary>
        public Grid Grid
        {
            get { return FindGrid(_Hosted.View); }
        }

        /// <summary>
        /// Runs the command as a click on its button would: only while its status is Enabled. False when disabled.
        /// </summary>
        public bool Execute(string command)
        {
            Command target = WorkItem.Commands[command];
            if (target.Status != CommandStatus.Enabled)
            {
                return false;
            }
            target.Execute();
            return true;
        }

        /// <summary>
        /// The items placed for a command in the UI extension site (a shell site name or the name the work item
        /// registered its context menu under), or in every site when site is null.
        /// </summary>
        public List<ToolStripItem> Items(string command, string site = null)
        {
            return WorkItem.UIExtensionSites.Where(s => site == null || s.Key == site).Select(s => s.Value).OfType<ToolCommandCollection>()
                .SelectMany(c => All(c.Items)).Where(i => i.Name == command).ToList();
        }

        /// <summary>
        /// Reloads the list as the host's refresh does.
        /// </summary>
        public void Refresh()
        {
            _Hosted.Refresh();
        }

        /// <summary>
        /// The document properties dialog (modal); OK applies the pages' changes and keeps the properties.
        /// </summary>
        public DialogResult ShowProperties()
        {
            DialogResult result = HostShell.ShowProperties((ISupportsProperties)WorkItem, _Hosted.Properties, _Shell);
            if (result == DialogResult.OK)
            {
                SaveProperties();
            }
            return result;
        }

        /// <summary>
        /// The print preview (modal) of the work item's print data.
        /// </summary>
        public void ShowPrintPreview()
        {
            HostShell.ShowPrintPreview(_Hosted.GetPrintData(), _Shell);
        }

        /// <summary>
        /// F1: opens the help file of the work item's help context with the system's viewer (Mono's Help.ShowHelp does
        /// nothing), or says why not; returns the context.
        /// </summary>
        public HelpContext ShowHelp()
        {
            HelpContext help = _Hosted.GetDefaultHelpContext();
            if (help == null)
            {
                return null;
            }
            try
            {
                if (!File.Exists(help.Url))
                {
                    throw new FileNotFoundException("Die Hilfedatei " + help.Url + " ist nicht vorhanden.");
                }
                Process.Start(help.Url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(_Shell, ex.Message, "Hilfe (Thema " + help.Parameter + ")");
            }
            return help;
        }

        /// <summary>
        /// A double click on the row, as the user does it in the grid.
        /// </summary>
        public void DoubleClick(GridRow row)
        {
            Grid.DoubleClickRow(row);
        }

        /// <summary>
        /// Selects these rows in the grid (the first becomes the active row), as the user does with Ctrl+click.
        /// </summary>
        public void Select(params GridRow[] rows)
        {
            Grid.SelectRows(rows);
        }

        /// <summary>
        /// Closes the shell window; the work item is torn down and its properties are kept.
        /// </summary>
        public void Close()
        {
            _Shell.Close();
        }

        internal void TearDown()
        {
            if (_Closed)
            {
                return;
            }
            _Closed = true;
            WorkItem.OnTearingDown();
            SaveProperties();
        }

        /// <summary>
        /// The properties kept from the last run, completed by the work item's defaults.
        /// </summary>
        private void LoadProperties()
        {
            var container = new PropertyContainer(_Serializer, _Loader);
            container.Populate(_Loader.Load(_PropertyKey));
            foreach (PropertyElementBase property in (WorkItem as ISupportsProperties)?.DefaultProperties ?? new PropertyList())
            {
                if (!container.Properties.Any(p => p.Name == property.Name))
                {
                    container.Properties.Add(property);
                }
            }
            _Hosted.Properties = container;
        }

        private void SaveProperties()
        {
            if (_Hosted.Properties != null)
            {
                _Loader.Save(_PropertyKey, _Serializer.Serialize(_Hosted.Properties.Properties));
            }
        }

        private static IEnumerable<ToolStripItem> All(ToolStripItemCollection items)
        {
            return items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem d ? All(d.DropDownItems) : new ToolStripItem[0]));
        }

        private static Grid FindGrid(Control control)
        {
            return control as Grid ?? control.Controls.Cast<Control>().Select(FindGrid).FirstOrDefault(g => g != null);
        }
    }
}
