/*
 * Runs the ELSTER order list as a tabbed view: it builds the toolbar and context-menu commands,
 * wires operator, model and Entity Framework context together, and handles preview, settings,
 * send, delete, archiving and OneClick actions. When the view is shown it checks the ERiC minimum
 * version, imports portal-created orders, builds the model, applies portal answers and protocols
 * to matching orders, and starts a timer. That timer stops itself on its first tick and launches a
 * correction run guarded by marker files, plus archiving of waiting orders. Many branches depend
 * on the setup type, file options load once per instance, and teardown cancels the background
 * token and disposes everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Linq;
using Dorrinex.Windows.PDFBase;
using Basis.DataLayer;
using Basis.Tools;
using Basis.Tools.EnumExtension;
using Basis.Windows.Forms.Browser;
using Interop.WACyElsterBasis;
using Interop.WACyElsterLink;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.Utility;
using Elrovia.Data.Cache.DataObjects;
using Elrovia.Elster.MicroKernel;
using Elrovia.Elster.MicroKernel.Contract;
using Elrovia.Elster.Versendeliste.Anlagenhelper;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Elster.Versendeliste.Data.Fallarten;
using Elrovia.Elster.Versendeliste.DocumentProperties;
using Elrovia.Elster.Versendeliste.ElsterView;
using Elrovia.Elster.Versendeliste.Interfaces;
using Elrovia.Elster.Versendeliste.Print;
using Elrovia.Elster.Versendeliste.ProtocolView;
using Elrovia.Elster.Versendeliste.Views;
using Elrovia.Elster.Versendeliste.XmlView;
using Elrovia.Framework.Library;
using Elrovia.Framework.Library.Commands;
using Elrovia.Framework.Library.Services;
using Elrovia.Framework.Library.WorkItemProperties;
using Elrovia.Framework.Library.Workspaces;
using Elrovia.Framework.Resources;
using Elrovia.Kernel;
using Elrovia.Kernel.Services;
using Elrovia.Kernel.Types;
using Elrovia.Print.Interfaces;
using Elrovia.Tax.Resources;
using TallComponents.PDF.Fonts;
using TallComponents.PDF.Shapes;
using DRAVABEX.Applications.Global.Base;
using DRAVABEX.Applications.Global.Docuware;
using DRAVABEX.Applications.Global.Portal;
using DRAVABEX.Applications.Global.Portal.PortalZuordnung;
using DRAVABEX.Druck.PDFHelper;
using DRAVABEX.Runtime.InteropServices;
using ContextData = Elrovia.Kernel.ContextData;
using DataGridRow = Basis.Windows.Forms.Browser.DataGridRow;
using DataGridView = Basis.Windows.Forms.Browser.DataGridView;
using Document = Interop.WACyDMSInterface.Document;
using Font = TallComponents.PDF.Fonts.Font;
using Timer = System.Timers.Timer;

namespace Elrovia.Elster.Versendeliste
{
    /// <summary>
    /// Workitem für die Elsterliste
    /// </summary>
    public class WorkItem : ElroviaWorkItem<ElsterView.ElsterView, IElsterView>, ISupportsProperties
    {


        /// <summary>
        /// Die ID für die Ansicht, welche in den Properties des Dokuments gespeichert wird.
        /// </summary>
        private const string CURRENTVIEWKEY = "CurrentView";

        /// <summary>
        /// Null until OnShown builds the view-bound model or GetOutputRows builds one without a
        /// view; Refresh returns early while it is null, and teardown removes it from Items and
        /// disposes it when it is an ElsterModel.
        /// </summary>
        private IElsterModel _Model;
        /// <summary>
        /// Built lazily by the Pages getter and cleared in OnClosed and teardown, so every
        /// ISupportsProperties member that reads it expects Pages to have been called first.
        /// </summary>
        private List<PropertyView> _PropertyPages;
        /// <summary>
        /// Shared with the model and the print path; OnBuiltUp reads it back from Items so that
        /// later code uses the instance registered in the WorkItem.
        /// </summary>
        private Operator _Operator;
        /// <summary>
        /// The context menu and its command collection are joined through the UI extension site
        /// named by _UiContextExtension, which BuildUpCommands registers.
        /// </summary>
        private ContextMenuStrip _ContextMenuStrip;
        private ToolCommandCollection _ContextCommands;
        private ElsterContext _ElsterContext;
        /// <summary>
        /// A fresh GUID per instance, so two open lists never register the same extension site
        /// name; teardown unregisters it and then clears it.
        /// </summary>
        private string _UiContextExtension = Guid.NewGuid().ToString();
        /// <summary>
        /// Cancelled in teardown; the timer jobs receive its token so the correction run can stop
        /// between records.
        /// </summary>
        private CancellationTokenSource _TokenSource;
        /// <summary>
        /// True when the default employee has the Waechterlein type; it selects the property
        /// defaults and is passed to the general properties page.
        /// </summary>
        public bool ASPMandant { get; private set; }
        /// <summary>
        /// Five-second timer whose Elapsed handler starts the background jobs; only OnShown starts
        /// it.
        /// </summary>
        private readonly Timer _Timer;

        /// <summary>
        /// Cache for the file options keyed by option name; filled on the first read of
        /// Aktenoptionen and then reused for the life of the instance.
        /// </summary>
        private Dictionary<string, OptionElement> _Aktenoptionen;
        private ConnectionManager _ConnectionManager;
        private ElroviaSettings _ElroviaSettings = new ElroviaSettings();
        /// <summary>
        /// Lazy because building either object needs Context.MitId, which is only in Items after
        /// build-up; _Utilities also forces _AktenoptionenElster when it is created.
        /// </summary>
        private Lazy<Controller.Utilities> _Utilities;
        private Lazy<Data.AktenoptionenElster> _AktenoptionenElster;
        /// <summary>
        /// True while AutomatischeArchivierungNachDocuWare runs; SendeAnArchiv reads it to decide
        /// whether to prepare the COM login id before storing files.
        /// </summary>
        private bool _blAutoArchiv;

        /// <summary>
        /// Set in OnShown; outside the ERiC check paths it is simply true, and it is false only
        /// when the version check ran and failed.
        /// </summary>
        internal bool IstEricMindestversionErfüllt { get; private set; }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public WorkItem()
        {

            // The Entity Framework context is created from the settings' connection string and
            // lives until teardown; every order lookup, insert and SaveChanges in this class goes
            // through it.
            this._ElsterContext = new ElsterContext(_ElroviaSettings.ConnectionString);
            // Database.Log receives every SQL statement Entity Framework issues, so the generated
            // queries appear on the console output.
            _ElsterContext.Database.Log = Console.Write;
            _ContextMenuStrip = new ContextMenuStrip();
            _ContextCommands = new ToolCommandCollection(_ContextMenuStrip.Items, ToolCommandCollection.OwnerTypes.ContextMenu);
            _TokenSource = new CancellationTokenSource();
            // Interval is 5 000 ms; the timer is only wired here and does not run until OnShown
            // calls Start.
            _Timer = new Timer(5_000);
            _Timer.Elapsed += Timer_Elapsed;

            // Neither factory runs until Value is first read, which happens in OnShown's import
            // path or through InitUtilities.
            _AktenoptionenElster = new Lazy<Data.AktenoptionenElster>(InitAktenoptionenElster);
            _Utilities = new Lazy<Controller.Utilities>(InitUtilities);
        }

        /// <summary>
        /// Falls Smartpart-Infornationen verändert werden müssen, kann dies hier am besten getan werden.
        /// </summary>
        /// <returns>Die Smartpart-Informationen</returns>
        public override ISmartPartInfo SmartPartInfo
        {
            get
            {
                // A new info object is returned on every get; ShowRemoveDataMessage reads Title
                // from it as the message box caption.
                var info = new ExtendedTabSmartPartInfo();
                ((SmartPartInfo)info).Title = "Elster-Auftragsliste";
                return info;
            }
        }

        /// <summary>
        /// die kontextsensitive Hilfe
        /// </summary>
        /// <param name="helpForDocumentCalled"></param>
        /// <returns></returns>
        protected override HelpContext GetDefaultHelpContext(bool helpForDocumentCalled)
        {
            // Help is opened by topic id from fibu.chm in the configured help folder, parented to
            // the view when the view is a Control.
            return new HelpContext
            {
                Command = HelpNavigator.TopicId,
                Parameter = 573.ToString(),
                Url = Path.Combine(_ElroviaSettings.HelpPath, "fibu.chm"),
                ParentControl = base.View as Control
            };
        }

        /// <summary>
        /// Prüft, ob der ADS-Versand im Rewe-Versandformat über das Portal erfolgt (Aktenoption DRAVABEX.Akte.Options.Elster.ADS = 0).
        /// </summary>
        /// <returns></returns>
        private bool IsSBSReweADSVersand()
        {
            // Each condition is only evaluated when the previous one passed, so portal checks are
            // skipped entirely outside the Dokumente setup or when the ADS option is absent; the
            // result is true only if all pass and the option value reads "0".
            bool blIstSBS = false;

            if (ReweApplicationSettings.GetSetupType() == SetupType.Dokumente)
            {
                string sAktenoptionADSERIC = "DRAVABEX.Akte.Options.Elster.ADS";

                if (Aktenoptionen.ContainsKey(sAktenoptionADSERIC))
                {
                    bool portalReweSBSBetaActivated = PortalRequest.IsPortalSbsReweBetaKeyActivated();
                    if (portalReweSBSBetaActivated)
                    {
                        bool IstPortalAktiviert = PortalStatusHelper.PortalAktiviert();
                        if (IstPortalAktiviert)
                        {
                            bool blIstOnboarded = Onboarding.CheckIsOnBoardedAfterPortalConnection();
                            if (blIstOnboarded)
                            {
                                // The option value is compared as text, so any stored value whose
                                // string form is not exactly "0" keeps the result false.
                                if (Aktenoptionen[sAktenoptionADSERIC].Value.ToString() == "0")
                                {
                                    blIstSBS = true;
                                }
                            }
                        }
                    }
                }
            }

            return blIstSBS;
        }

        /// <summary>
        /// Zeigt die Fragmeldung zum löschen von Datensätzen an
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private DialogResult ShowRemoveDataMessage(Auftrag item)
        {

            // With this counter at zero the ZM-specific branch below is not taken, and the dialog
            // shows either the default removal text or the text for sent orders.
            int AuftragLoeschenMitZmWarnung = 0;

            String Message = MicroKernel.Resources.MSG_RemoveData;

            // Only the Versendet status swaps the question; every other status keeps the resource
            // text.
            if(item.Status == Status.Versendet )
            {
                Message = "Soll der einzige an das Finanzamt übermittelte Datensatz gelöscht werden?";
            }

            string ApplicationTitle = this.SmartPartInfo.Title;

            if (AuftragLoeschenMitZmWarnung != 0)
            {
                if (item.Status == Status.NichtVersendet)
                {
                    Message = "Löschen nicht versendeter ZM Fälle problematisch! \n\n";
                    Message += "Das Löschen des EG ZM Meldeformulars aus der Elster-Sendeliste entfernt nicht die Kennzeichnung der in das Formular eingeflossenen Buchungen. \n\n";
                    Message += "Vor einer erneuten Übernahme der Daten in das EG ZM Meldeformular muss diese Kennzeichnung in den Buchungen zurückgesetzt werden.  \n\n";
                    Message += "Das Zurücksetzen kann manuell im Dokument ZM Einzelnachweis über Korrektur in den betreffenden Datensätzen vorgenommen werden.\n\n";
                    Message += "Möchten Sie diesen Steuerfall wirklich aus der Liste löschen?";
                    return MessageBox.Show(Message, ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                }
                else
                {
                    return MessageBox.Show(Message, ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                }
            }
            else
            {
                // Button2 is the default, so pressing Enter answers No; DarfGelöschtWerden deletes
                // only on Yes.
                return MessageBox.Show(Message, ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            }
        }

        /// <summary>
        /// Returns the cells that are visible in the browser
        /// </summary>
        /// <returns></returns>
        private IEnumerable<DataGridRow> GetOutputRows()
        {
            // The rows come either from a throw-away grid bound to a freshly built model or, once
            // a model exists, from the visible view's rows.
            var rows = new List<DataGridRow>();
            if (_Model == null)
            {
                // The new model has no view; it is stored in _Model, so afterwards Refresh and
                // later calls treat the list as initialised until OnShown replaces it.
                _Model = new ElsterModel(null, this._Operator, this, this._ElsterContext,this._ConnectionManager);

                // A grid that is never shown, used only to turn the model's data source into rows
                // for printing or archiving.
                DataGridView v = new DataGridView();
                v.DataSource = _Model.DataSource;

                foreach (DataGridRow row in GetRowsRecursively(v.Rows))
                {
                    rows.Add(row);
                }
            }
            else
            {
                // Taking rows from the live view means the user's current filter applies, since
                // GetRowsRecursively skips filtered rows.
                foreach (var row in GetRowsRecursively(base.View.Rows))
                {
                    rows.Add(row);
                }
            }
            return rows;
        }

        internal IEnumerable<DataGridRow> GetRowsRecursively(DataGridRowList rowList)
        {
            // Depth-first, parent before children: a row that is not a data row or is filtered out
            // is skipped together with all its child bands. Example: parent A with children A1 and
            // A2, then B, yields A, A1, A2, B.
            foreach (var row in rowList)
            {
                if (row.IsDataRow && row.IsFilteredOut == false)
                {
                    yield return row;

                    foreach (DataGridBand band in row.ChildBands)
                    {
                        foreach (var childRow in GetRowsRecursively(band.Rows))
                        {
                            yield return childRow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Das WorkItem wurde gebaut
        /// </summary>
        /// <param name="id">Die ID, in der das WorkItem gebaut wurde</param>
        public override void OnBuiltUp(string id)
        {
            // Registers the shared Operator under the key "Operator" only once, so a rebuilt
            // WorkItem keeps the existing instance.
            base.OnBuiltUp(id);

            if (!Items.Contains("Operator"))
            {
                base.Items.Add(_Operator = new Operator(Services.Get<Database>(), this.Cache, this.Services), "Operator");
            }

            // Evaluated once at build-up; later changes to the default employee do not update
            // ASPMandant.
            ASPMandant = this.Cache.Employees.DefaultEmployee.Type == Employee.EmployeeTypes.Waechterlein;

            //damit die Ereignissbehandler richtig hinzugefügt werden.
            _Operator = Items.Get<Operator>("Operator");
            // The operator gets the view handle so its dialogs can be owned by the list window.
            _Operator.ViewContainer = View.Handle;

            // Reading Aktenoptionen here runs the stored procedure and fills the option cache for
            // the rest of the instance's life.
            _ConnectionManager = new ConnectionManager(this.Aktenoptionen);
        }

        /// <summary>
        /// Aktualisiert die Liste.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [CommandHandler("Refresh")]
        public void OnRefreshClicked(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Räumt das WorkItem beim Beenden auf.
        /// </summary>
        public override void OnTearingDown()
        {
            // Timer and token are stopped first so no background job starts while the shared
            // objects below are being disposed.
            _PropertyPages = null;
            //Timer stoppen
            _Timer.Stop();
            _Timer.Elapsed -= Timer_Elapsed;
            // Cancellation only asks the running correction loop to break; the token source is
            // dropped right after, and Timer_Elapsed cannot read it again because the timer was
            // already stopped and unhooked.
            _TokenSource.Cancel();
            _TokenSource = null;

            // Removes the context-menu site registered in BuildUpCommands before the menu and its
            // command collection are released.
            base.UIExtensionSites.UnregisterSite(_UiContextExtension);
            _UiContextExtension = null;
            _ContextMenuStrip = null;
            _ContextCommands = null;

            // The model is removed from Items before disposal so the container no longer hands out
            // a disposed object.
            if (Items.ContainsObject(_Model))
            {
                Items.Remove(_Model);
            }
            if (_Model != null)
            {
                (_Model as ElsterModel)?.Dispose();
            }
            _Model = null;

            if (Items.ContainsObject(_Operator))
            {
                Items.Remove(_Operator);
            }

            if (_ConnectionManager != null)
            {
                _ConnectionManager.Dispose();
            }
            _ConnectionManager = null;
            _Operator = null;

            // The data context goes last among the members because the model and operator may
            // still reference it while they are released.
            _ElsterContext.Dispose();
            _ElsterContext = null;
            _ElroviaSettings = null;
            base.OnTearingDown();

            // The current grid layout is stored into the document property after the base
            // teardown; CurrentViewProperty creates the property when it is missing.
            if (Properties != null)
            {
                this.CurrentViewProperty.Value = View.CurrentViewStream;
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first turns the timer into a one-shot; both jobs are async void, so they
            // return at their first await and run concurrently.
            _Timer.Stop();
            KorrekturGewerbeElsterShopItems(_TokenSource.Token);
            AutomatischeArchivierungNachDocuWare(_TokenSource.Token);
        }

        /// <summary>
        /// Aktualisiert den Inhalt der Presenters
        /// </summary>
        public override void Refresh()
        {
            // The connection manager is refreshed even when the model does not exist yet.
            base.Refresh();

            if (_ConnectionManager != null)
            {
                _ConnectionManager.Refresh();
            }

            // Before OnShown builds the model there is nothing to reload, and portal answers are
            // not fetched either.
            if (_Model == null)
            {
                return;
            }

            // Portal answers are fetched in every setup except Dokumente, where they are fetched
            // only when the portal-based ADS route is active.
            if (ReweApplicationSettings.GetSetupType() != SetupType.Dokumente || IsSBSReweADSVersand())
            {
                GetElsterAntworten();
            }

            _Model.Refresh();
        }

        /// <summary>
        /// Liefert die Aktenoptionen
        /// </summary>
        private Dictionary<string, OptionElement> Aktenoptionen
        {
            // Lazy load: the first read runs TAX_ElsterSettings_Get for the default employee and
            // keeps the result; later reads return the same dictionary without touching the
            // database.
            get
            {
                if (_Aktenoptionen != null)
                {
                    return _Aktenoptionen;
                }
                else
                {
                    _Aktenoptionen = new Dictionary<string, OptionElement>();
                    DataContext dbContext = this.Services.Get<DataContext>();
                    // The stored procedure is filtered by the default employee's id, so options
                    // are per employee.
                    DbParameter[] dbp = new DbParameter[] { dbContext.CreateParameter("@EmployeeId", this.Cache.Employees.DefaultEmployee.ID) };
                    // CloseConnection closes the underlying connection as soon as the reader is
                    // disposed at the end of the using block.
                    using (NullableDataReader reader = dbContext.ExecuteReader("TAX_ElsterSettings_Get", CommandType.StoredProcedure, CommandBehavior.CloseConnection, dbp))
                    {
                        while (reader.Read())
                        {
                            // Dictionary.Add throws if two rows share a Name, so option names must
                            // be unique in the result.
                            this._Aktenoptionen.Add(reader.GetString("Name"), new OptionElement() { Key = reader.GetString("Name"), Value = reader.GetValue("Value") });
                        }
                    }
                    return _Aktenoptionen;
                }
            }
        }

        /// <inheritdoc />
        public sealed override List<ISection> GetPrintData()
        {
            // Produces at most one section: the visible rows plus header values for employee,
            // client, office, number and address.
            List<ISection> sections = new List<ISection>();

            System.Collections.Generic.IEnumerable<DataGridRow> outputRows = GetOutputRows();

            if (outputRows != null)
            {
                // The section is built from the same row enumeration as archiving, so print output
                // follows the grid's current filter.
                BrowserPrintSection section = new BrowserPrintSection("Elster Versendeliste", outputRows);
                var nv = section.DocumentInformations as Elrovia.Print.NamedValueCollection;
                if (nv != null)
                {
                    if (this.Cache.Employees.DefaultEmployee != null)
                    {
                        nv.Add("MitarbeiterName", this.Cache.Employees.DefaultEmployee.PersonalData.FullName);
                    }

                    // Header values are added only when a client is loaded; without a client only
                    // the employee name is set.
                    if (Cache.Clients.Client != null)
                    {
                        var mandantName = this.Cache.Clients.Client.PersonalData.FullName;

                        // Verwende den Firmennamen, wenn kein Personenname vorhanden ist.
                        if (string.IsNullOrEmpty(mandantName))
                        {
                            if (this.Cache.Clients.Company != null)
                            {
                                mandantName = this.Cache.Clients.Company.Name;
                            }
                        }

                        nv.Add("MandantName", mandantName);

                        // When the client has no office, the client name is also used as the
                        // office name.
                        if (Cache.Clients.Client.Office != null)
                        {
                            nv.Add("KanzleiName", Cache.Clients.Client.Office.Name);
                        }
                        else
                        {
                            nv.Add("KanzleiName", mandantName);
                        }

                        nv.Add("MandantNr", Cache.Clients.Client.PersonalData.Number);

                        // Address type 102 is looked up in the client's address list; if absent,
                        // no address line is printed.
                        Address address = this.Cache.Clients.Client.Addresses.Find(102);
                        if (address != null)
                        {
                            nv.Add("MandantAdresse", address.FullName);
                        }
                    }
                }
                sections.Add(section);
            }
            return sections;
        }

        /// <summary>
        /// Hole die verarbeiteten Elsterantworten ab.
        /// </summary>
        internal void FetchAssessments()
        {
            // The COM ELSTER link object is built, used for the fetch dialog and destroyed inside
            // the using scope; the error message filled by the call is not read afterwards.
            using (Functions.GetTL())
            {
                var elsterLink = new CElsterLinkMainClass();
                elsterLink.gConstructor();
                elsterLink.plCallerHwnd = 0;
                string ermessage = null;
                var systemtyp = GetSystemTyp();
                // The caller window handle is set to 0 above, so the dialog has no owner window;
                // the system type comes from the current setup.
                elsterLink.gShowBescheidAbholen(Context.MitId, Context.ZustKanzlei, systemtyp, ref ermessage);
                elsterLink.gDestructor();
            }
        }

        /// <summary>
        /// Liefert den interopSystemtyp zu den gesetzten Typ in Reweapplicationsettings
        /// </summary>
        /// <returns></returns>
        private static geBasisSystemTyp GetSystemTyp()
        {
            // Each of the three known setup types maps to one interop system type; any other setup
            // throws NotImplementedException.
            switch (ReweApplicationSettings.GetSetupType())
            {
                case SetupType.Dokumente:
                    return geBasisSystemTyp.geBasisSystemTypREWE;
                case SetupType.Unternehmensprogramm:
                    return geBasisSystemTyp.geBasisSystemTypDATEV;
                case SetupType.Rechenzentrum:
                    return geBasisSystemTyp.geBasisSystemTypDATEVRZ;
                default:
                    throw new NotImplementedException("SetupTyp nicht gefunden");
            }
        }

        /// <summary>
        /// Zeige die Druckvorschau an
        /// </summary>
        /// <param name="auftrag"></param>
        internal void ZeigeDruckvorschau(Auftrag auftrag)
        {
            // The fallart metadata decides which preview is shown: Offenlegung and the digital
            // financial report have their own viewers, everything else becomes a PDF.
            FallArtBase fallArtBase = FallArtBase.CreateMetaInformation(auftrag.Fallart, auftrag.AuftragDetail.ElsterXml, auftrag.Jahr);

            // Both special cases return immediately, so the controller below is never created for
            // them.
            if (fallArtBase.UnterfallArt == Unterfallart.Offenlegung)
            {
                ZeigeDruckvorschauOffenlegung(auftrag);
                return;
            }

            if (fallArtBase.UnterfallArt == Unterfallart.DigitalerFinanzbericht)
            {
                ZeigeDruckvorschauDigitalerFinanzbericht(auftrag);
                return;
            }

            // Druckvorschau für jede andere Fallart.
            using (var oHelper = new Controller.Operator(_ElsterContext, Cache.Employees.DefaultEmployee.ID, Services.Get<Basis.DataLayer.DataContext>(), Cache, Services))
            {
                // Absenderadresse und Bescheidschlüssel aktualisieren
                oHelper.AktualisiereAbsenderadresse(auftrag, fallArtBase);
                // Sender address and notice key are refreshed before generating the preview, so
                // the PDF reflects the current data; the transfer route is fixed to data-carrier
                // transfer here.
                oHelper.AktualisiereBescheidschlüssel(auftrag, fallArtBase, Versandweg.Datenträgerübertragung, true);
                // Null bytes mean the PDF could not be generated; the flow then falls back to the
                // stored server answer.
                byte[] bytes = oHelper.GibDruckvorschau(auftrag, string.Empty);

                // Without a server answer the user gets the ERiC error code and text stored on the
                // order.
                if (bytes == null)
                {
                    // versuche die Rückantwort anzuzeigen.
                    if (ZeigeRueckantwort(auftrag) == false)
                    {
                        MessageBox.Show($"Das Pdf konnte nicht erzeugt werden. Fehlercode:{auftrag.EricFehlercode}, {auftrag.EricFehlertext}", "Druckvorschau");
                    }

                    return;
                }

                // Temporäre Datei für unbearbeitetes PDF anlegen.
                string unchanged = Path.GetTempFileName();
                // Two temp files are used: the unchanged PDF as input and a copy with the preview
                // markers removed as output.
                string erased = Path.GetTempFileName();

                // Das unbearbeitete PDF in die temporäre Datei kopieren.
                File.WriteAllBytes(unchanged, bytes);

                // Both marker texts are erased from the PDF; the status stamp added below replaces
                // the wording.
                PDFHelper.EraseText(unchanged, erased, new List<string> { "*** Vorschau ***", "Sendedatum:  keine Datenübermittlung" });

                byte[] erasedbytes;

                // Queued orders get a status line with the send time at the top right of the first
                // page; unsent orders get a fixed line at the top left; all others show the
                // cleaned PDF as is.
                if (IstAuftragInWarteschlange(auftrag))
                {

                    // Datensatz wurde abgeschick aber noch nicht vom Server bestätigt
                    // Text im pdf rechts ergänzen
                    string text = $"{auftrag.Status.Description()} {auftrag.GesendetAm}";
                    Font font = Font.HelveticaBold;
                    double size = 11;

                    // Coordinates are PDF points on the first page; the text is built from the
                    // status description and GesendetAm, so an empty GesendetAm leaves only the
                    // status.
                    TextShape textshape = new TextShape(200, 785, text, font, size);


                    string output = Path.GetTempFileName();
                    PDFHelper.SetTextShape(erased, output, textshape, PageSelection.First);

                    erasedbytes = File.ReadAllBytes(output);

                    if (File.Exists(output))
                    {
                        File.Delete(output);
                    }
                }
                else if (auftrag.Status == Status.NichtVersendet)
                {
                    // Datensatz wurde noch gar nicht abgeschickt
                    // Text im pdf oben links ergänzen
                    string text = "Vor Datenübertragung";
                    Font font = Font.HelveticaBold;
                    double size = 11;
                    // Different position from the queue stamp: this text sits at the top left of
                    // the first page.
                    TextShape textshape = new TextShape(42, 811, text, font, size);

                    string output = Path.GetTempFileName();

                    PDFHelper.SetTextShape(erased, output, textshape, PageSelection.First);
                    erasedbytes = File.ReadAllBytes(output);

                    // temp datei löschen
                    if (File.Exists(output))
                    {
                        File.Delete(output);
                    }
                }
                else
                {
                    // Sent or failed orders show the cleaned PDF without any stamp.
                    erasedbytes = File.ReadAllBytes(erased);
                }

                // The viewer gets a copy of the bytes, so the temp files can be removed right
                // after.
                ZeigePdfDokumentAn(new List<byte[]> { erasedbytes });


                // temp datei löschen
                if (File.Exists(unchanged))
                {
                    // Only the two temp files from this method are removed; the stamped output
                    // file was already deleted in its branch.
                    File.Delete(unchanged);
                }
                if (File.Exists(erased))
                {
                    File.Delete(erased);
                }
            }
        }

        /// <summary>
        /// Zeige die Druckvorschau für die Offenlegung und Finanzbericht
        /// </summary>
        /// <param name="auftrag"></param>
        private void ZeigeDruckvorschauOffenlegung(Auftrag auftrag)
        {
            // Previews Offenlegung data; both checks must pass, otherwise the method does nothing
            // and shows no message.
            var offenlegungsPreview = new Controller.Helpers.OffenlegungPreview();
            bool gesetztWpHandelsgesetz = false;
            string eBilanzPfad = string.Empty;
            string diFinPfad = string.Empty;
            string istGmbH = string.Empty;
            bool istGmbHCoKG = false;
            //Prüfungen WpHG, Rechtsform und eBilanz - oder DiFin -Datei

            if (offenlegungsPreview.CheckWPHandel(auftrag) && offenlegungsPreview.CheckDirugProperties(auftrag, ref gesetztWpHandelsgesetz, ref eBilanzPfad, ref diFinPfad, ref istGmbH, ref istGmbHCoKG))
            {
                string eBilanzPreview = string.Empty, diFinPreview = string.Empty;
                // The preview is built from the order's ELSTER XML; the ref arguments receive the
                // paths of the e-balance and DiFin preview files as alternatives.
                var pathToFile = offenlegungsPreview.CreatePreview(auftrag.AuftragDetail.ElsterXml, ref eBilanzPreview, ref diFinPreview);
                // A generated preview file goes to the XML viewer; otherwise the fallback texts
                // from the alternative previews are shown in a stop message.
                if (File.Exists(pathToFile))
                {
                    //vermutlich Offenlegung korrekt erstellt, ein vernünftiger Preview konnte erstellt werden: das Preview-File wird mittels eines XMLViewers gezeigt
                    var xmlviewer = new XmlViewer();
                    xmlviewer.Navigate(pathToFile);
                    xmlviewer.ShowDialog();
                }
                else
                {
                    // The e-balance preview wins over the DiFin preview when both exist.
                    string xmlFile = "";

                    if (File.Exists(eBilanzPreview))
                    {
                        xmlFile = eBilanzPreview;

                    }
                    else if (File.Exists(diFinPreview))
                    {
                        xmlFile = diFinPreview;
                    }

                    var text = "";
                    if (!string.IsNullOrEmpty(xmlFile))
                    {
                        // The fallback file is read as UTF-7 and shown with a header line; an
                        // empty file or no file yields the "no preview" text.
                        string fileText = File.ReadAllText(xmlFile, Encoding.UTF7);
                        if (!string.IsNullOrEmpty(fileText))
                        {
                            text = "Rückgabe des Bundesanzeigers\n\n" + fileText;
                        }
                        else
                        {
                            text = "Es wurde keine Vorschaudatei erstellt.";
                        }
                    }
                    else
                    {
                        text = "Es wurde keine Vorschaudatei erstellt.";
                    }
                    MessageBox.Show(text, "Vorschau der Offenlegung", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }


                // temporäres Vorschauverzeichnis löschen
                var outDir = Path.GetDirectoryName(pathToFile);
                // The whole folder that holds the preview is deleted recursively; a null path
                // gives a null folder name, which Directory.Exists reports as missing.
                if (Directory.Exists(outDir))
                {
                    Directory.Delete(outDir, true);
                }
            }
        }

        private void ZeigeDruckvorschauDigitalerFinanzbericht(Auftrag auftrag)
        {
            // Unlike the Offenlegung preview, only the preview file itself is deleted afterwards,
            // not its folder.
            var preview = new DigitalerFinanzberichtPreview();
            var pathToFile = preview.CreatePreview(auftrag.AuftragDetail.ElsterXml);

            if (!File.Exists(pathToFile))
            {
                MessageBox.Show("Bei Erstellung der Ansicht ist ein Fehler aufgetreten. Bitte öffnen Síe Dokument erneut.\n(Das Preview-File wurde nicht gefunden.)");
                return;
            }

            var xmlviewer = new XmlViewer();
            xmlviewer.Navigate(pathToFile);
            xmlviewer.ShowDialog();

            // The dialog is modal, so the file is deleted only after the viewer is closed.
            if (File.Exists(pathToFile))
            {
                File.Delete(pathToFile);
            }
        }

        /// <summary>
        /// Prüft, ob der Auftrag sich beim Portal in der Warteschlange befindet, d. h. noch nicht bestätigt wurde.
        /// </summary>
        /// <param name="auftrag"></param>
        /// <returns>Gibt true zurück falls der Auftrag sich noch in der Warteschlange befindet. Andernfalls gibt es false zurück.</returns>
        private bool IstAuftragInWarteschlange(Auftrag auftrag)
        {
            // These three statuses mean the data was handed over but final confirmation is still
            // missing; ZeigeDruckvorschau stamps them with status and send time.
            return auftrag.Status == Status.DatenübertragungWarteschlange
                   || auftrag.Status == Status.PortalWartend
                   || auftrag.Status == Status.PortalUebertragungWarten;
        }

        /// <summary>
        /// Zeigt den Inhalte des GUI-Fensters an (falls im aktuellen Auftrag vorhanden und gespeichert).
        /// </summary>
        /// <param name="auftrag"></param>
        /// <returns></returns>
        private bool ZeigeRueckantwort(Auftrag auftrag)
        {
            // False tells ZeigeDruckvorschau to show the ERiC error message instead.
            if (string.IsNullOrEmpty(auftrag.AuftragDetail.RueckgabeXml))
            {
                return false;
            }

            // versuche das response-xml anzuzeigen.
            XmlViewer xmlviewer = new XmlViewer { XmlData = auftrag.AuftragDetail.RueckgabeXml };
            xmlviewer.ShowDialog();
            return true;
        }

        /// <summary>
        /// Zeigt die im Array stehenden PDFs an.
        /// </summary>
        /// <param name="pdfDaten"></param>
        internal void ZeigeKomprimierteErklärung(List<byte[]> pdfDaten)
        {
            // Thin wrapper so callers outside this class can open the protocol viewer, which is
            // private and static.
            ZeigePdfDokumentAn(pdfDaten);
        }

        /// <summary>
        /// Öffnet einen Dialog zum Ändern der Einstellungen
        /// </summary>
        /// <param name="item"></param>
        internal void ShowSettings(Auftrag item)
        {
            // Orders with a send time open the send-specific settings dialog; unsent orders are
            // edited through the controller, after which the commands are re-evaluated.
            if (item.GesendetAm != null)
            {
                var sVW = new SettingsViewVersand(item, this.Cache);
                sVW.ShowDialog();
            }
            else
            {
                // The controller uses the same data context as the list, so its edits are visible
                // to the model.
                using var auftragController = new Controller.Operator(_ElsterContext, Cache.Employees.DefaultEmployee.ID, Services.Get<Basis.DataLayer.DataContext>(), this.Cache, Services);
                auftragController.EinstellungenBearbeiten(item);
                _Model.UpdateCommands();
            }
        }

        /// <summary>
        /// Holt die Antworten vom ELSTER-Server ab.
        /// </summary>
        private void GetElsterAntworten()
        {
            // Fetches the portal's processed ELSTER answers, applies each to its order, confirms
            // the handled messages to the portal, and then processes the protocols.
            TraceWriteLine("Prüfe todebug.ini");

            // hier darf nix initialisiert werden.
            var tooIni = new IniFileWrapper(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DORRINEX", "todebug.ini"));

            // Setting noelsterantworten=1 in the debug section of todebug.ini in the roaming
            // profile skips all answer and protocol processing.
            var sValue = tooIni.GetIniValue("debug", "noelsterantworten");
            if (sValue.HasValue() && sValue.Equals("1"))
            {
                TraceWriteLine("Verbeitung der Elsterantworten wird unterdrückt");
                return;
            }

            // The wait cursor is reset in finally, also when an exception leaves the method.
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Die Elsternachrichteneinträge stehen in der Vz_Nachricht-Tabelle.
                int iPersonId = GetPersonIdForPortalRequest();
                // The person id is 0 for a central file, so a central file fetches answers for all
                // persons.
                var nachrichten = PortalRequest.GetElsterAntworten(NachrichtenVerarbeitungsstatus.Ok, iPersonId);
                TraceWriteLine("START Nachrichtverarbeitung Elster- Auftragsliste");
                TraceWriteLine($"Anzahl Nachrichten - {nachrichten.Count}");
                var verarbeiteteAntworten = new List<IElsterAntwort>();
                foreach (var nachricht in nachrichten)
                {
                    TraceWriteLine($"START Nachrichtverarbeitung für MessageId {nachricht.MessageId}");
                    TraceWriteLine(nachricht.KundeElement);

                    // Elemente filtern (Elster bei Einkommensteuer etc., Offenlegung bei Offenlegung, Difin bei Digitalem Finanzbericht)
                    var elements = XDocument.Parse(nachricht.KundeElement).Descendants().Where(p => p.Name.LocalName == "Elster" || p.Name.LocalName == "Offenlegung" || p.Name.LocalName == "Difin");

                    // Collects one result per element so the message is confirmed only when every
                    // element in it was handled.
                    var exportResults = new List<Tuple<bool, XElement>>();
                    foreach (var elsterElement in elements)
                    {
                        bool result = VerarbeiteElsterElement(elsterElement);
                        exportResults.Add(Tuple.Create(result, elsterElement));
                    }

                    // All returns true for an empty list, so a message without any Elster,
                    // Offenlegung or Difin element is confirmed as well; a false result keeps the
                    // message on the portal for the next run.
                    if (exportResults.All(a => a.Item1))
                    {
                        TraceWriteLine($"Setze Nachricht auf verarbeitet {nachricht.MessageId}");
                        verarbeiteteAntworten.Add(nachricht);
                    }
                    TraceWriteLine($"ENDE Nachrichtverarbeitung für MessageId {nachricht.MessageId}");
                }

                // The handled messages are confirmed in one call after the loop; messages kept
                // back are returned again by the next fetch.
                PortalRequest.SetElsterAntwortenVerarbeitet(verarbeiteteAntworten);

                // Führe Verarbeitung für die Elster Protokolle durch
                RückmeldungVerarbeiteProtokolle();
            }
            catch (ApplicationException ex)
            {
                TraceWriteLine(ex.Message);
                MessageBox.Show(ex.Message);
            }
            finally
            {
                TraceWriteLine("ENDE Nachrichtverarbeitung Elster- Auftragsliste");
                // This finally block calls UpdateCommands on _Model, so both callers reach here
                // only after a model exists: Refresh checks for null first, and OnShown builds the
                // model before calling.
                _Model.UpdateCommands();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Ermittelt die Personenid die beim Holen der ElsterMeldungen vom Portal verwendet wird.
        /// </summary>
        /// <returns></returns>
        private int GetPersonIdForPortalRequest()
        {
            // A central file asks the portal with person id 0. Otherwise the context's person id
            // is used.
            var id = Context.PersonId;
            // See GetElsterAntworten: the id 0 widens the request to every person.
            if (Context.Aktentyp == AktentypBasis.Zentral)
                id = 0;
            return id;
        }

        /// <summary>
        /// Bearbeitet ein Elster Element in der PortalNachricht.
        /// </summary>
        /// <param name="elsterElement"></param>
        /// <returns></returns>
        private bool VerarbeiteElsterElement(XElement elsterElement)
        {
            // Returns false only when the message must stay on the portal; every other path
            // returns true, including statuses that are not handled.
            var wrapper = new AdsAntwortWrapper(elsterElement);
            TraceWriteLine("Start - VerarbeiteElsterElement MeldungsId " + wrapper.MeldungsId);
            TraceWriteLine($"{elsterElement}");
            var status = wrapper.Status;
            TraceWriteLine("Meldung hat den Status " + status.Description());
            // Only final success, error and the interim confirmation are applied; other statuses
            // are logged and the message is treated as handled.
            if (status == NachrichtenStatus.Erfolg
                || status == NachrichtenStatus.Fehler
                || status == NachrichtenStatus.ZwischenBestaetigung)
            {
                Auftrag auftrag = null;
                TraceWriteLine("Suche Auftrag für MeldungsId " + wrapper.MeldungsId);
                // The order is matched by its Guid, which was stored as the message id when the
                // order was sent or imported.
                auftrag = _ElsterContext.Aufträge.FirstOrDefault(a => a.Guid == wrapper.MeldungsId);
                TraceWriteLineIf(auftrag == null, $"Auftrag für MeldungsId {wrapper.MeldungsId} nicht gefunden.");
                if (auftrag == null)
                {

                    // nach 30 Tagen, löschen wir die Antworten aus der Warteschlange heraus
                    int iTage = 30;
                    // With a 30-day limit as computed by IstFristAbgelaufen, an answer whose order
                    // is missing is kept until the limit passes and then dropped by returning
                    // true.
                    bool fristAbgelaufen = DateTime.Today.IstFristAbgelaufen(wrapper.Zeitstempel, iTage);
                    TraceWriteLine($"Aktuelles Datum:{DateTime.Today} - Nachricht Zeitstempel:{wrapper.Zeitstempel} - Frist in Tagen:{iTage} - IstFristAbgelaufen:{fristAbgelaufen}");

                    // Returning false here makes the caller leave the whole portal message
                    // unconfirmed.
                    if (fristAbgelaufen == false)
                    {
                        // wir müssen die Nachricht behalten.
                        return false;
                    }
                }

                // When the order is missing but the limit has passed, nothing is written and the
                // message is still confirmed.
                if (auftrag != null)
                {
                    TraceWriteLine($"Auftrag für MeldungsId {wrapper.MeldungsId} gefunden - RecordId:{auftrag.Id}");

                    switch (status)
                    {
                        case NachrichtenStatus.ZwischenBestaetigung:
                            RückmeldungVonClearingsystemEmpfangenVerarbeiten(auftrag, wrapper);
                            break;
                        case NachrichtenStatus.Erfolg:
                            RückmeldungErfolgVerarbeiten(auftrag, wrapper);
                            break;
                        case NachrichtenStatus.Fehler:
                            RückmeldungFehlerVerarbeiten(auftrag, wrapper);
                            break;
                        default:
                            break;
                    }

                    TraceWriteLine($"Änderungen im DatenContext:{_ElsterContext.ChangeTracker.HasChanges()}");
                    // Each element is saved at once, so a later failure in the same message does
                    // not undo the changes already written.
                    var records = _ElsterContext.SaveChanges();
                    TraceWriteLine($"{records} Datensätze gespeichert.");

                    // The file is told about the send only for PortalVersendet, which
                    // RückmeldungErfolgVerarbeiten sets.
                    if (auftrag.Status == Status.PortalVersendet)
                    {
                        TraceWriteLine("Benachrichtige Akte über Versand.");
                        BenachrichtigeAkte(new List<Auftrag> { auftrag }, 2);
                    }
                }
            }
            else
            {
                TraceWriteLine($"Status {status} wurde nicht verarbeitet.");
            }
            TraceWriteLine("Ende - VerarbeiteElsterElement MeldungsId " + wrapper.MeldungsId);
            return true;
        }

        /// <summary>
        /// Bearbeitet die Rückantwort für eine Zwischenbestätigung
        /// </summary>
        /// <param name="auftrag"></param>
        /// <param name="wrapper"></param>
        private void RückmeldungVonClearingsystemEmpfangenVerarbeiten(Auftrag auftrag, AdsAntwortWrapper wrapper)
        {
            // Only a queued order moves on; an order that already has a later or final status
            // keeps it when a late interim confirmation arrives.
            if (auftrag.Status != Status.DatenübertragungWarteschlange)
            {
                return;
            }

            // Status and send time change in memory only; VerarbeiteElsterElement saves them after
            // this call returns.
            auftrag.Status = Status.PortalUebertragungWarten;
            SetzeZeitstempelFürAuftrag(wrapper, auftrag);
        }


        /// <summary>
        /// Bearbeitet mehrere ELster Protokolle aus dem Portal mit Status VerarbeitetOk
        /// </summary>
        private void RückmeldungVerarbeiteProtokolle()
        {
            // Setting noelsterprotokolle=1 in todebug.ini skips only the protocol step; answers
            // are still processed.
            TraceWriteLine("Prüfe todebug.ini");
            var tooIni = new IniFileWrapper(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DORRINEX", "todebug.ini"));

            var sValue = tooIni.GetIniValue("debug", "noelsterprotokolle");
            if (sValue.HasValue() && sValue.Equals("1"))
            {
                TraceWriteLine("Verbeitung der Elsterprotokolle wird unterdrückt");
                return;
            }

            var verarbeiteteProtokolle = new List<IElsterProtokoll>();
            TraceWriteLine("Start - RückmeldungVerarbeiteProtokolle");

            // Every protocol ends up in the confirmed list: missing order, missing file and stored
            // file are all treated as handled.
            var protokolle = PortalRequest.GetElsterProtokolle(NachrichtenVerarbeitungsstatus.Ok, GetPersonIdForPortalRequest());
            TraceWriteLine($"Anzahl Protokolle - {protokolle.Count}");
            foreach (var portalProtokoll in protokolle)
            {

                TraceWriteLine($"Beginn Nachrichtverarbeitung für MessageId {portalProtokoll.MessageId}");
                TraceWriteLine("Suche Auftrag für MeldungsId " + portalProtokoll.MeldungId);
                // The order's Guid in string form must equal MeldungId exactly, including case and
                // format.
                var auftrag = _ElsterContext.Aufträge.FirstOrDefault(a => a.Guid.ToString() == portalProtokoll.MeldungId);
                if (auftrag == null)
                {
                    // der Auftrag existiert nicht oder existiert nicht mehr. in beiden Fällen entfernen wir die PortalNachricht.
                    TraceWriteLine("Auftrag für MeldungsId " + portalProtokoll.MeldungId + " nicht gefunden. Setze Status auf verarbeitet");
                    verarbeiteteProtokolle.Add(portalProtokoll);
                }

                if (auftrag != null)
                {
                    TraceWriteLine($"Auftrag für MeldungsId {portalProtokoll.MeldungId} gefunden - RecordId:{auftrag.Id}");
                    TraceWriteLine("Pfad zum Protokoll - " + portalProtokoll.ProtokollDateiPfadFullName);
                    // The protocol file path comes from the portal; when it exists, its content
                    // becomes the order's PDF data and is saved immediately.
                    if (File.Exists(portalProtokoll.ProtokollDateiPfadFullName))
                    {
                        TraceWriteLine("Protokoll einlesen.");
                        // PdfDaten is stored as a string; GibDateiInhalt and SendeAnArchiv use
                        // Encoding.Default in both directions, so the same encoding must be used
                        // when reading it back.
                        auftrag.AuftragDetail.PdfDaten = GibDateiInhalt(portalProtokoll.ProtokollDateiPfadFullName);

                        TraceWriteLine($"Änderungen im DatenContext:{_ElsterContext.ChangeTracker.HasChanges()}");
                        var records = _ElsterContext.SaveChanges();
                        TraceWriteLine($"{records} Datensätze gespeichert.");

                        // A file that cannot be deleted is only logged; the protocol is still
                        // confirmed.
                        try
                        {
                            TraceWriteLine("Lösche temporäre Datei.");
                            File.Delete(portalProtokoll.ProtokollDateiPfadFullName);
                        }
                        catch (Exception)
                        {
                            TraceWriteLine("Datei " + portalProtokoll.ProtokollDateiPfadFullName + " konnte nicht gelöscht werden.");
                        }
                        TraceWriteLine($"Setze Nachricht auf verarbeitet {portalProtokoll.MessageId}");
                        verarbeiteteProtokolle.Add(portalProtokoll);
                    }
                    else
                    {
                        // A missing file is treated as handled too, so the portal does not send
                        // this protocol again.
                        TraceWriteLine("Datei " + portalProtokoll.ProtokollDateiPfadFullName + " nicht vorhanden. Setze Status auf verarbeitet");
                        verarbeiteteProtokolle.Add(portalProtokoll);
                    }
                }
                TraceWriteLine($"Ende Nachrichtverarbeitung für MessageId {portalProtokoll.MessageId}");
            }
            PortalRequest.SetElsterProtokolleVerarbeitet(verarbeiteteProtokolle);
            TraceWriteLine("Ende - RückmeldungVerarbeiteProtokolle");
        }

        private string GibDateiInhalt(string fileName)
        {
            // Only the exact lowercase extension .zip takes the archive path; anything else is
            // read as text.
            if (Path.GetExtension(fileName) == ".zip")
            {
                // The PDF is extracted from the archive with the fixed password given here and
                // returned as a string.
                return ZipFiles.ExtractPdfFromZipFile(fileName, "<ZIP_PASSWORD>");
            }
            // Encoding.Default is the system ANSI code page, the same one SendeAnArchiv and
            // GetTransferFiles use to turn PdfDaten back into bytes.
            return File.ReadAllText(fileName, Encoding.Default);
        }

        /// <summary>
        /// Bearbeitet die Rückantwort, wenn der Auftrag erfolgreich war
        /// </summary>
        /// <param name="auftrag"></param>
        /// <param name="wrapper"></param>
        private void RückmeldungErfolgVerarbeiten(Auftrag auftrag, AdsAntwortWrapper wrapper)
        {
            TraceWriteLine("Start - RückmeldungErfolgVerarbeiten");
            // The status is set first; VerarbeiteElsterElement checks it after saving to decide
            // whether to notify the file.
            auftrag.Status = Status.PortalVersendet;

            TraceWriteLineIf(!wrapper.Transferticket.HasValue(), "Transferticket ist leer.");
            // The wrapper's transfer ticket is the default; an empty ticket is only logged and
            // still stored.
            var transferticket = wrapper.Transferticket;
            SetzeZeitstempelFürAuftrag(wrapper, auftrag);

            if (auftrag.Fallart == Elrovia.Elster.Versendeliste.Data.DataContract.Unterfallart.Offenlegung)
            {
                // Transferticket ist nur bei anderen Fällen sinnvoll.
                transferticket = wrapper.Auftragsnummer;
                // For Offenlegung the order number replaces the ticket, and the file is marked as
                // published with the send date, or DateTime's default when none is given.
                Functions.SetOffenlegungsStatus(true, auftrag.DocumentId, wrapper.Sendedatum.GetValueOrDefault(), wrapper.Auftragsnummer);
            }
            if (auftrag.Fallart == Elrovia.Elster.Versendeliste.Data.DataContract.Unterfallart.DigitalerFinanzbericht)
            {
                transferticket = wrapper.Auftragsnummer;
            }

            // Written last, so the Offenlegung and digital financial report overrides above take
            // effect.
            auftrag.Transferticket = transferticket;
            TraceWriteLine("Ende - RückmeldungErfolgVerarbeiten");
        }

        /// <summary>
        /// Bearbeitet die Rückantwort, wenn ein Fehler aufgetreten ist
        /// </summary>
        /// <param name="auftrag"></param>
        /// <param name="wrapper"></param>
        private void RückmeldungFehlerVerarbeiten(Auftrag auftrag, AdsAntwortWrapper wrapper)
        {
            TraceWriteLine("Start - RückmeldungFehlerVerarbeiten");
            // Error code and text from the answer are kept on the order and shown later by the
            // preview when no PDF can be built.
            auftrag.Status = Status.Fehlerhaft;
            auftrag.EricFehlercode = wrapper.FehlerCode;
            auftrag.EricFehlertext = wrapper.Fehlertext;
            SetzeZeitstempelFürAuftrag(wrapper, auftrag);

            if (auftrag.Fallart == Elrovia.Elster.Versendeliste.Data.DataContract.Unterfallart.Offenlegung)
            {
                // A failed Offenlegung resets the published flag in the file and uses the current
                // time as the date.
                Functions.SetOffenlegungsStatus(false, auftrag.DocumentId, DateTime.Now, string.Empty);
            }
            TraceWriteLine("Ende - RückmeldungFehlerVerarbeiten");
        }

        private void SetzeZeitstempelFürAuftrag(AdsAntwortWrapper wrapper, Auftrag auftrag)
        {
            TraceWriteLine("Start - Zeitstempel setzen.");
            // A default DateTime means the answer had no timestamp; then GesendetAm stays as it
            // was.
            if (wrapper.Zeitstempel != new DateTime())
            {

                DateTime sendeDatum = wrapper.Zeitstempel;
                // An explicit send date overrides the timestamp; the timestamp is only the
                // fallback.
                if (wrapper.Sendedatum != null)
                {
                    sendeDatum = (DateTime)wrapper.Sendedatum;
                }

                TraceWriteLine($"Versendedatum {sendeDatum} in Auftrag setzen.");
                auftrag.GesendetAm = sendeDatum;
            }
            TraceWriteLine("Ende - Zeitstempel setzen.");
        }


        /// <summary>
        /// Zeigt den Sendedialog für die angegeben Aufträge an.
        /// </summary>
        /// <param name="aufträge"></param>
        internal void ZeigeSendedialogAn(List<Auftrag> aufträge)
        {
            // The send dialog works on the shared data context; changes are saved after it closes
            // and the commands are refreshed first.
            using (var oHelper = new Controller.Operator(_ElsterContext, Cache.Employees.DefaultEmployee.ID, Services.Get<Basis.DataLayer.DataContext>(), Cache, Services))
            {
                oHelper.ZeigeSendedialogAn(aufträge);
                _Model.UpdateCommands();
                // Saved before notifying the file, so the file is only told about orders whose
                // status is already persisted.
                _ElsterContext.SaveChanges();
            }

            // Orders sent directly in the dialog get status 2 on the file, the same value used
            // after a successful portal answer.
            foreach (var auftrag in aufträge)
            {
                if (auftrag.Status == Status.Versendet)
                {
                    BenachrichtigeAkte(new List<Auftrag> {auftrag}, 2);
                }
            }
        }

        /// <summary>
        /// Benachrichtigt die Akte über den Versand.
        /// </summary>
        /// <param name="versendete"></param>
        /// <param name="status"></param>
        private void BenachrichtigeAkte(IEnumerable<Auftrag> versendete, int status)
        {
            // Orders with DocumentId 0 are skipped; orders imported from the portal are created
            // with DocumentId 0, so they never notify a file.
            foreach (var auftrag in versendete)
            {
                if (auftrag.DocumentId != 0)
                {
                    Functions.SetElsterStatus(status, auftrag.DocumentId);
                }
            }
        }

        /// <summary>
        /// Gibt an, ob der angegeben Datensatz gelöscht werden darf.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal bool DarfGelöschtWerden(Auftrag item)
        {
            try
            {
                // Deletes on Yes and returns whether anything was saved; on No it falls through to
                // return false without touching the context.
                if (ShowRemoveDataMessage(item) == DialogResult.Yes)
                {
                    // MessageBrunnen zurücksetzen, bevor gelöscht wird
                    item.HistoryObjects = new HierarchicalElsterObjectList();

                    // Auftrag lösch anstoßen.
                    _ElsterContext.Aufträge.Remove(item);

                    // neue DSGVO_Protokoll einträge
                    if (item.GesendetAm != null)
                    {

                        // True when the person and the employee on the order are the same id; the
                        // flag goes into the privacy protocol entry.
                        var persOderMandant = item.PersonId == item.MitarbeiterId;

                        var mitarbeiter = this.Cache.Employees.DefaultEmployee;

                        // A privacy protocol entry is written only for orders that were sent,
                        // recording who deleted which order with its fallart and year.
                        var protokoll = new DsgvoProtokollElster(item.PersonId, persOderMandant, item.Nummer, item.Kurzname, 2, item.GesendetAm.Value, mitarbeiter.LoginName, mitarbeiter.PersonalData.FullName, item.Fallart, item.Jahr);
                        _ElsterContext.DsgvoProtokollElster.Add(protokoll);
                    }

                    // Speichern
                    int i = _ElsterContext.SaveChanges();

                    // Zero saved rows means nothing was deleted, so the file is not notified.
                    if (i != 0)
                    {
                        // Bei Offenlegungen darf nichts an die Akte geschickt werden
                        if (item != null && item.Fallart != Unterfallart.Offenlegung)
                        {
                            BenachrichtigeAkte(new List<Auftrag> { item }, 0);
                        }
                    }

                    // Status 0 was sent to the file above for every saved deletion except
                    // Offenlegung orders.
                    return (i != 0);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
                // The unsaved removal and DSGVO entry are undone, so no later SaveChanges carries
                // them out.
                foreach (var entry in _ElsterContext.ChangeTracker.Entries().Where(e => e.State == System.Data.Entity.EntityState.Deleted || e.State == System.Data.Entity.EntityState.Added).ToList())
                {
                    entry.State = entry.State == System.Data.Entity.EntityState.Added ? System.Data.Entity.EntityState.Detached : System.Data.Entity.EntityState.Unchanged;
                }
                // After rolling back the tracked changes the caller gets false and the order stays
                // in the list.
                return false;
            }

            return false;
        }

        /// <summary>
        /// Liefert die Umgebungsdaten
        /// </summary>
        internal ContextData Context => Items.Get<ContextData>("ContextInformation");


        /// <summary>
        /// Liefert die Dokumenteneignschaften
        /// </summary>
        internal PropertyList DocumentProperties => Properties.Properties;


        /// <summary>
        /// Liefert die Dokumenteneigenschaft "CurrentView"
        /// </summary>
        internal PropertyElement<string> CurrentViewProperty
        {
            get
            {
                // Without a properties object the caller gets null; teardown checks Properties
                // before using this property.
                if (Properties == null)
                {
                    return null;
                }

                // Created on first access with empty values and added to the list, so later reads
                // return the same element.
                var p = Properties.Properties.GetProperty<string>(CURRENTVIEWKEY);
                if (p == null)
                {
                    p = new PropertyElement<string>(CURRENTVIEWKEY)
                    {
                        DefaultValue = string.Empty,
                        Description = string.Empty,
                        Name = CURRENTVIEWKEY,
                        ParentValue = string.Empty,
                        Value = string.Empty
                    };
                    Properties.Properties.Add(p);
                }
                return p;
            }
        }


        /// <summary>
        /// A new view store is generated on every access, keyed by the logged-in employee and the
        /// list name.
        /// </summary>
        internal ViewHandlerBase ViewHandler => Services.Get<Database>().GenerateViewStore(Context.MitId, "Elrovia.Lists.MainElsterList");

        private CommandHolder BuildDefaultButton(string name)
        {
            // Every default button goes to the same sites as the other list commands, including
            // the context menu.
            return base.BuildDefaultButton(name, DefaultUIExtensionSites, null);
        }

        /// <summary>
        /// A new collection on every read, holding the smart part, its tools, the edit site and
        /// this instance's context-menu site.
        /// </summary>
        private Collection<string> DefaultUIExtensionSites => new Collection<string>
        {
            UIExtensionSiteSmartpart,
            UIExtensionSiteSmartpartTools, 
            UIExtensionSiteEdit,
            _UiContextExtension
        };

        /// <summary>
        /// Standard-Commands hinzufügen
        /// </summary>
        protected override void BuildUpCommands()
        {
            // The context-menu site must exist before any command names it in
            // DefaultUIExtensionSites, so registration comes first.
            UIExtensionSites.RegisterSite(_UiContextExtension, _ContextCommands);

            ///~ Refresh Command
            CommandHolders.Add(BuildDefaultButton("Refresh"));

            // Separators use the same sites as the buttons so the groups line up in both toolbar
            // and context menu.
            CommandHolders.Add(BuildCommand(CommandTypes.Separator, "Separator1", string.Empty, null, DefaultUIExtensionSites));

            ///~ Delete Command
            CommandHolders.Add(BuildDefaultButton("Delete"));

            CommandHolders.Add(BuildCommand(CommandTypes.Separator, "Separator2", string.Empty, null, DefaultUIExtensionSites));

            ///~ Send Command
            CommandHolders.Add(BuildDefaultButton("Send"));

            ///~ Settings Command
            CommandHolders.Add(BuildCommand(CommandTypes.Button, "Elster.List.Einstellungen", MicroKernel.Resources.CMD_Settings, ResourceAccess.GetIcon("Options"), DefaultUIExtensionSites));

            CommandHolders.Add(BuildCommand(CommandTypes.Separator, "Separator3", string.Empty, null, DefaultUIExtensionSites));
            // A dropdown whose child commands are added below; its command-type list holds the
            // dropdown followed by three defaults.
            var protocolsCommand = BuildCommand(CommandTypes.Dropdown, "Elster.List.Protocols", MicroKernel.Resources.CMD_Protocols, null, DefaultUIExtensionSites, new List<CommandTypes> { CommandTypes.Dropdown, CommandTypes.Default, CommandTypes.Default, CommandTypes.Default });
            CommandHolders.Add(protocolsCommand);
            protocolsCommand.Commands.Add(BuildCommand(CommandTypes.Button, "Elster.List.Preview", MicroKernel.Resources.CMD_Preview)); //Vorschau
            protocolsCommand.Commands.Add(BuildCommand(CommandTypes.Button, "Elster.List.Protocol", MicroKernel.Resources.CMD_Protocol)); //Protokoll
            protocolsCommand.Commands.Add(BuildCommand(CommandTypes.Separator, "Separator4", null));
            protocolsCommand.Commands.Add(BuildCommand(CommandTypes.Button, "Elster.List.Elsterinformationsschreiben", "Elster Informationsschreiben (DSGVO)"));
            protocolsCommand.Commands.Add(BuildCommand(CommandTypes.Button, "Elster.List.EricRueckantwort", "ERiC- Rückantwort"));
            protocolsCommand.Commands.Add(BuildCommand(CommandTypes.Button, "Elster.List.ServerAnswer", MicroKernel.Resources.CMD_EricServerAnswer)); //RueckgabeXml anzeigen
            protocolsCommand.Commands.Add(BuildCommand(CommandTypes.Button, "Elster.List.EricLog", "ERiC- Log"));

            // The label lists e-balance, DiFin and Offenlegung protocols only outside the
            // Dokumente setup.
            var desc = ReweApplicationSettings.GetSetupType() == SetupType.Dokumente ? "Protokolle E-Bilanz" : "Protokolle E-Bilanz, DiFin, Offenlegung";
            CommandHolders.Add(BuildCommand(CommandTypes.Button, "Elster.List.ProtocolsSonstige", desc, null, DefaultUIExtensionSites));

            // These assessment and tax-account commands are only built outside the Dokumente
            // setup.
            if (ReweApplicationSettings.GetSetupType() != SetupType.Dokumente)
            {
                var abholenCommand = this.BuildCommand(CommandTypes.Button, "Elster.List.FetchAssessments", MicroKernel.Resources.CMD_FetchAssessments, ResourceAccess.GetIcon("Bescheidabfrage"), DefaultUIExtensionSites);
                abholenCommand.ViewStyle = CommandViewStyle.Image;
                CommandHolders.Add(BuildCommand(CommandTypes.Separator, "Elster.List.Steuerkontenabfrage_Separator", string.Empty, null, DefaultUIExtensionSites));
                abholenCommand = BuildCommand(CommandTypes.Button, "Elster.List.BescheideAnzeigen", "Bescheide", ResourceAccess.GetIcon("Anlage_PDF"), DefaultUIExtensionSites);
                abholenCommand.ViewStyle = CommandViewStyle.Image;
                abholenCommand = BuildCommand(CommandTypes.Button, "Elster.List.Steuerkontenabfrage", MicroKernel.Resources.CMD_Steuerkontenabfrage, ResourceAccess.GetIcon("Steuerkontenabfrage"), DefaultUIExtensionSites);
                abholenCommand.ViewStyle = CommandViewStyle.Image;
                CommandHolders.Add(abholenCommand);

            }

            var supportCommand = BuildCommand(CommandTypes.Dropdown, "Elster.List.Support", "Support", null, DefaultUIExtensionSites, new List<CommandTypes> { CommandTypes.Dropdown, CommandTypes.Default, CommandTypes.Default, CommandTypes.Default });
            CommandHolders.Add(supportCommand);
            supportCommand.Commands.Add(BuildCommand(CommandTypes.Button, "Elster.List.XmlAnzeigen", "Xml anzeigen", Elrovia.Framework.Resources.Icons_Akte.Preview));
            supportCommand.Commands.Add(BuildCommand(CommandTypes.Button, "Elster.List.SupportfallErzeugen", "Supportfall erzeugen", Elrovia.Tax.Resources.Icons_Akte.Archiv));
            supportCommand.Commands.Add(BuildCommand(CommandTypes.Button, "Elster.List.MeldungsIdsAnzeigen", "MeldungsIds anzeigen"));

            ///~ ViewConfigurationCommand
            CommandHolders.Add(BuildCommand(CommandTypes.Button, "Ansichtskonfiguration", MicroKernel.Resources.ViewConfig, MicroKernel.Resources.ViewConfig_Desc, "Tools", null, 0, new List<string> { "View" }, new List<CommandTypes> { CommandTypes.Button }));

            ///~ ViewConfigurationCommand reset
            CommandHolders.Add(BuildCommand(CommandTypes.Button, "Standardansicht", MicroKernel.Resources.ViewConfigReset, MicroKernel.Resources.ViewConfigReset_Desc, "Tools", null, 0, new List<string> { "View" }, new List<CommandTypes> { CommandTypes.Button }));

            // einzelner Archiv-Button  = Archiv-Senden
            var archiv = BuildCommand(CommandTypes.Button, "AnArchivSenden", "Übernahme nach DocuWare", Icon.FromHandle(Elrovia.Lists.Resources.Icons.Archivieren.GetHicon()), DefaultUIExtensionSites);
            archiv.ToolTip = "Übernahme nach DocuWare";
            this.CommandHolders.Add(archiv);

            // einzelner Archiv-Button mit Indexfelder bearbeiten = ArchivMitDocuwareTools            
            var archiv2 = this.BuildCommand(CommandTypes.Button, "AnArchivSendenMitIndex", "Übernahme nach DocuWare mit Indexfelder bearbeiten", Icon.FromHandle(Elrovia.Lists.Resources.Icons.Archivieren_mit_Indexfelder_Bearbeiten.GetHicon()), DefaultUIExtensionSites);
            archiv2.ToolTip = "Übernahme nach DocuWare mit Indexfelder bearbeiten";
            this.CommandHolders.Add(archiv2);

            // einzelner Archiv-Button  = Archiv-Senden an den Briefkorb SendeAnArchivBriefkorb
            var archiv3 = this.BuildCommand(CommandTypes.Button, "AnArchivSendenBriefkorb", "Übernahme in den DocuWare-Briefkorb", Icon.FromHandle(Elrovia.Lists.Resources.Icons.ArchivierenBasket.GetHicon()), DefaultUIExtensionSites);
            archiv3.ToolTip = "Übernahme in den DocuWare-Briefkorb";
            this.CommandHolders.Add(archiv3);

            // einzelner Archiv-Button  = Archiv-Senden anlagen
            var anlagen = this.BuildCommand(CommandTypes.Button, "AnlagenAnzeigen", "Elster Anhänge anzeigen", Icon.FromHandle(Elrovia.Lists.Resources.Icons.Attachment_32x32.GetHicon()), DefaultUIExtensionSites);
            anlagen.ToolTip = "Elster Anhänge anzeigen";
            this.CommandHolders.Add(anlagen);

            // The OneClick menu adds its own commands and returns early in the Dokumente setup.
            BuildUpCommandsOneClick();

            // Runs after every holder is built, so the view's export command is copied from the
            // finished command set.
            base.View.DefaultCommands.CopyExportCommandFrom(this.CommandHolders, this.Commands, "Export");

        }

        private void BuildUpCommandsOneClick()
        {
            // No OneClick menu in the Dokumente setup.
            if (ReweApplicationSettings.GetSetupType() == SetupType.Dokumente)
            {
                return;
            }

            //OneClick Menu
            var oneclickImage = Icon.FromHandle(Dorrinex.Resources.Images.ApplicationImages.Global_Dokumente_ins_Portal_senden_24.GetHicon());
            var oneclickMenuText = "Dokumente versenden an DORRINEX OneClick Dokumente";
            var oneclickMenuText2 = "Versenden als DORRINEX OneClick-Kommunikation";
            var oneclickMenuImage = Icon.FromHandle(Dorrinex.Resources.Images.ApplicationImages.Global_Portal_Nachrichten_24.GetHicon());
            // The dropdown holds two children: sending the PDF to OneClick documents and sending
            // it as a OneClick communication.
            var oneClickMenuCommand = this.BuildCommand(CommandTypes.Dropdown, "OneClick", "DORRINEX OneClick", oneclickImage, DefaultUIExtensionSites, new List<CommandTypes> { CommandTypes.Dropdown, CommandTypes.Default, CommandTypes.Default, CommandTypes.Default });
            CommandHolders.Add(oneClickMenuCommand);
            oneClickMenuCommand.Commands.Add(BuildCommand(CommandTypes.Button, "AnOneClickDokumenteSenden", oneclickMenuText, oneclickImage));//OneClick Menu - Dokumente versenden
            oneClickMenuCommand.Commands.Add(BuildCommand(CommandTypes.Button, "AlsOneClickCommunikationVersenden", oneclickMenuText2, oneclickMenuImage));//OneClick Menu - als Kommunikation versenden
        }

        protected override void OnShown(DataEventArgs<ViewPresenterPair<IElsterView>> e)
        {
            base.OnShown(e);

            // Attaches the menu that BuildUpCommands filled through the context-menu extension
            // site.
            e.Data.View.ContextMenuStrip = _ContextMenuStrip;
            // The ERiC check runs in the same cases as the portal answer fetch; in every other
            // case the minimum version counts as met.
            if (ReweApplicationSettings.GetSetupType() != SetupType.Dokumente || IsSBSReweADSVersand())
            {
                // Reading Value here builds the lazy utilities and, through InitUtilities, the
                // file options object.
                if (_Utilities.Value.DatenIni.EricVersionCheckerIgnore)
                {
                    WacLog.Trace.TraceInformation("ERiC-Mindestversionsprüfung mit Schalter in Daten.ini übersprungen");
                    IstEricMindestversionErfüllt = true;
                }
                else
                {
                    string sMessage = string.Empty;
                    // Valid fills sMessage with the reason, which is shown to the user when the
                    // check fails.
                    if (Dorrinex.Business.Global.EricMtApiWrapper.EricVersionChecker.Valid(ref sMessage) == false)
                    {
                        WacLog.Trace.TraceInformation("ERiC-Mindestversion nicht erfüllt");
                        IstEricMindestversionErfüllt = false;
                        MessageBox.Show(sMessage, "ERiC Mindestversionsprüfung");
                    }
                    else
                    {
                        IstEricMindestversionErfüllt = true;
                    }
                }
            }
            else
            {
                // Dokumente without the portal ADS route does not use ERiC here, so the flag is
                // set without checking.
                IstEricMindestversionErfüllt = true;
            }
            // Portal-created orders are imported before the model is built, outside the Dokumente
            // setup only.
            if (ReweApplicationSettings.GetSetupType() != SetupType.Dokumente)
            {
                GetElsterAuftraegeOnlineSteuer();
            }
            // Replaces any view-less model GetOutputRows may have built; this one is bound to the
            // shown view and registered in Items as "Model".
            _Model = new ElsterModel(e.Data.View, this._Operator, this, this._ElsterContext, this._ConnectionManager);
            this.Items.Add(_Model, "Model");
            // Runs after the model exists because GetElsterAntworten calls _Model.UpdateCommands
            // in its finally block.
            if (ReweApplicationSettings.GetSetupType() != SetupType.Dokumente || IsSBSReweADSVersand())
            {
                GetElsterAntworten();
            }

            // The timer is started here, once the view and model exist; it raises Elapsed on the
            // view's thread.
            _Timer.SynchronizingObject = View;
            _Timer.Start();
        }

        /// <summary>
        /// Ersetellt einen Supportfall
        /// </summary>
        /// <param name="item"></param>
        public void SupportfallErzeugen(Auftrag item)
        {
            // A null order is ignored; otherwise the helper builds the support case from the
            // order, settings and data context.
            if (item == null)
            {
                return;
            }
            var helper = new Supporthelper(item, this._ElroviaSettings, this._ElsterContext);
            helper.ErzeugeSupportfall();
        }

        /// <summary>
        /// Liefert einen DictionaryEntry der Standard-Einstellungen
        /// </summary>
        PropertyList ISupportsProperties.DefaultProperties
        {
            get
            {
                PropertyList pl = new PropertyList();
                // Three defaults: status 0, type 6998 for ASPMandant or 0 otherwise, and the
                // ASPMandant flag itself.
                pl.Add(new PropertyElement<int>(Constants.PropertyItemNames.STATUSPROPERTY, null, 0, 0, 0));
                pl.Add(new PropertyElement<int>(Constants.PropertyItemNames.TYPEPROPERTY, null, ASPMandant ? 6998 : 0, ASPMandant ? 6998 : 0, 0));
                pl.Add(new PropertyElement<bool>(Constants.PropertyItemNames.ISTASPMANDANT, null, ASPMandant, false, false));
                return pl;
            }
        }

        /// <summary>
        /// Ob die Properties Fehler enthalten
        /// </summary>
        bool ISupportsProperties.HasErrors
        {
            get
            {
                // True as soon as any page reports errors; with no pages it returns false.
                foreach (PropertyView i in _PropertyPages)
                {
                    if (i.HasErrors)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Bestätigung zum Beenden des WorkItems einfordern.
        /// </summary>
        /// <param name="permitted">"einfordern" oder nicht.</param>
        void ISupportsProperties.OnClosed(bool permitted)
        {
            // The base close runs with the context's person id before the pages are terminated and
            // released; the next Pages read builds them again.
            this.OnClosed(permitted, Context.PersonId);
            _PropertyPages.Terminate();
            _PropertyPages = null;
        }

        /// <summary>
        /// Properties ändern.
        /// </summary>
        void ISupportsProperties.ApplyChanges() 
        {
            // Pages are persisted first so that Refresh reloads the list with the new settings.
            _PropertyPages.PersistsPropertyPages();
            Refresh();
        }

        /// <summary>
        /// Liefert die Properties-Seiten
        /// </summary>
        List<PropertyView> ISupportsProperties.Pages
        {
            get
            {
                // Built on first access with a single general page configured for ASPMandant.
                if (null == _PropertyPages)
                {
                    _PropertyPages = new List<PropertyView>
                    {
                        new GeneralPropertiesView(ASPMandant)
                    };
                }
                return _PropertyPages;
            }
        }

        /// <summary>
        /// in der Basis implementation passiert nichts!
        /// </summary>
        void ISupportsProperties.Refresh()
        { 
        }

        /// <summary>
        /// Zeigt die im Array stehenden PDFs an.
        /// </summary>
        /// <param name="pdfDaten"></param>
        private static void ZeigePdfDokumentAn(List<byte[]> pdfDaten)
        {
            // Opened with Show, not ShowDialog, so the protocol window stays open alongside the
            // list.
            var Protocolview = new ProtocolView.ProtocolView();
            Protocolview.Model = pdfDaten;
            Protocolview.Show();
        }

        /// <summary>
        /// Prüft, ob User eine Einzelrecht hat
        /// </summary>
        /// <param name="personId"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        internal bool IstZugriffErlaubt(int personId, int documentId)
        {
            // A true PasswordCheck denies access outright; otherwise access depends on single
            // right 1 for the person, with the office flag from IstKanzlei.
            if (_Operator.PasswordCheck(personId, documentId, this.Context))
                return false;
            else
                return Services.Get<Elrovia.Framework.Library.Services.IUserRightsManagement>().HatEinzelrecht(personId, IstKanzlei(personId), 1);
        }

        /// <summary>
        /// Prüft, ob der Datenbankeintrag eine Kanzlei ist.
        /// </summary>
        /// <param name="personId"></param>
        /// <returns></returns>
        private bool IstKanzlei(int personId)
        {
            // The integer id is appended to the query text; the result is true only when
            // vzPerson.Kanzlei for that id reads -1.
            return this.Services.Get<DataContext>().ExecuteScalar<short>("SELECT vzPerson.Kanzlei FROM vzPerson where vzPerson.Ps_Id = " + personId.ToString()) == -1;
        }

        /// <summary>
        /// Prüft, ob User das Recht hat zu löschen
        /// </summary>
        /// <param name="personId"></param>
        /// <returns></returns>
        internal bool IstLöschenErlaubt(int personId)
        {
            // The file option is checked before the user right, so a disabled option denies
            // deletion without querying rights.
            if (IstAktenoptionLöschenErlaubt == false)
            {
                return false;
            }

            return Services.Get<Elrovia.Framework.Library.Services.IUserRightsManagement>().HatEinzelrecht(personId, IstKanzlei(personId), 8);

        }

        /// <summary>
        /// Liefert die Information ob die Aktenoption das löschen von Aufträgen in der Elsterliste erlaubt.
        /// </summary>
        /// <returns></returns>
        internal bool IstAktenoptionLöschenErlaubt
        {
            get
            {
                // Ist die Option gesetzt
                string optionWert = "DRAVABEX.Akte.Options.Elster.AuftragLoeschen";
                // A missing option counts as allowed; a present option decides through its ToBool
                // value.
                return Aktenoptionen.ContainsKey(optionWert) == false || Aktenoptionen[optionWert].ToBool();
            }
        }

        /// <summary>
        /// Liefert die Information ob die Aktenoption das DocuWare-Ablage nach Senden aktiv ist.
        /// </summary>
        /// <returns></returns>
        internal bool IstAutomatischeArchivierungNachDocuWareAktiv
        {
            get
            {
                // Unlike the delete option, a missing archive option counts as off.
                bool ablageAktiv = false;
                // Ist die Option gesetzt
                string optionWert = "DRAVABEX.Akte.Options.Elster.DocuWareAblageAuftrag";
                if (Aktenoptionen.ContainsKey(optionWert))
                {
                    ablageAktiv = Aktenoptionen[optionWert].ToBool();
                }
                return ablageAktiv;
            }
        }

        /// <summary>
        /// Schreibt eine Trace-Meldung.
        /// </summary>
        /// <param name="message"></param>
        private void TraceWriteLine(string message)
        {
            // Tracing failures are swallowed so logging can never interrupt answer or protocol
            // processing.
            try
            {
                WacLog.Trace.TraceInformation(message);
            }
            catch (Exception)
            {
            }
        }
        private void TraceWriteLineIf(bool condition, string message)
        {
            // Avoids building the message branch at the call site when the condition is false.
            if (condition)
            {
                TraceWriteLine(message);
            }
        }

        private async void KorrekturGewerbeElsterShopItems(CancellationToken token)
        {
            // One-off correction run guarded by marker files in the Protokolle folder, which is
            // shared by every workstation using the same data path.
            TraceWriteLine("KorrekturGewerbeElsterShopItems -- START--");
            // Finished marks a completed run, Locked marks a run in progress, Personen holds keys
            // already handled, and Log holds the result or the last exception.
            string FILE_NAME_FINISHED = Path.Combine(_ElroviaSettings.DataPath(), "Protokolle", "KorrekturGewerbeElsterFinished.txt");
            string FILE_NAME_LOG = Path.Combine(_ElroviaSettings.DataPath(), "Protokolle", "KorrekturGewerbeElsterLog.txt");
            string FILE_NAME_PERSONEN = Path.Combine(_ElroviaSettings.DataPath(), "Protokolle", "KorrekturGewerbeElsterPersonen.txt");
            string FILE_NAME_LOCKED = Path.Combine(_ElroviaSettings.DataPath(), "Protokolle", "KorrekturGewerbeElsterLocked.txt");
            // Read here: teardown clears the settings while the task below may still run.
            string connectionString = _ElroviaSettings.ConnectionString;

            // Either marker stops the run, so it is started at most once concurrently and never
            // again after a finished run; a crash that leaves Locked behind blocks later runs
            // until the file is removed.
            bool wasFinished = File.Exists(FILE_NAME_FINISHED);
            bool alreadyRunning = File.Exists(FILE_NAME_LOCKED);

            if (wasFinished || alreadyRunning)
            {
                return;
            }

            // The lock file records time and machine name; the finally block deletes it.
            File.WriteAllText(FILE_NAME_LOCKED, $"Korrekturlauf wurde um {DateTime.Now} von Workstation {Environment.MachineName} gestartet.");

            var datensätze = new List<string>();

            // Keys from an earlier interrupted run are loaded so those person and date pairs are
            // not deactivated twice.
            if (File.Exists(FILE_NAME_PERSONEN))
            {
                datensätze.AddRange(File.ReadLines(FILE_NAME_PERSONEN));
            }

            try
            {
                var scheduler = TaskScheduler.Default;
                // The task runs on the default scheduler with LongRunning, away from the UI
                // thread, and is awaited so the finally block runs only after it ends; a cancelled
                // token makes the await throw, which the catch writes to the log.
                await Task.Factory.StartNew(() =>
                {
                    // Log lines are collected in memory and written to disk after each query,
                    // unless cancelled.
                    var strLog = new List<string>();

                    // The first pass deactivates portal entries for the earliest sent date per
                    // person returned by the GewSt query.
                    var sql = GetQueryGewSt();
                    using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                    {
                        var com = new System.Data.SqlClient.SqlCommand(sql, connection);
                        connection.Open();
                        var reader = com.ExecuteReader(CommandBehavior.Default);
                        while (reader.Read())
                        {
                            // Column 0 is PersonId and column 1 the MIN(GesendetAm) alias,
                            // matching GetQueryGewSt's select list.
                            int personId = reader.GetInt32(0);
                            DateTime date = reader.GetDateTime(1);
                            var stringKey = $"{personId},{date}";
                            // The key is person id and date joined by a comma, for example "17,"
                            // followed by the date text; keys already in the list are skipped,
                            // both from this run and from earlier ones.
                            if (!datensätze.Contains(stringKey))
                            {
                                datensätze.Add(stringKey);
                                var log = PortalRequest.DeactivateElsterAdsByAuftragsdatum(personId, date);
                                strLog.Add(log);

                                // Cancellation is only checked after a new key was handled, so a
                                // run over already known keys does not stop early.
                                if (token.IsCancellationRequested)
                                {
                                    break;
                                }
                            }
                        }
                        reader.Close();
                        // The status message is sent even when the loop broke off because of
                        // cancellation.
                        PortalRequest.SendDatensammlungsNachrichtReorgStatus(DatensammlungStatus.Gestartet, DatensammlungZusatzinfo.KeinOnboarding);
                        strLog.Add($"Korrekturlauf GewSt und GewStZ wurde am {DateTime.Now} beendet.");

                        // A cancelled run writes no log, so the log file only ever holds complete
                        // passes.
                        if (!token.IsCancellationRequested)
                        {
                            File.WriteAllLines(FILE_NAME_LOG, strLog);
                        }
                        connection.Close();
                    }

                    // The second pass reads the first sent order per person from the USt query,
                    // together with its XML and year.
                    var sqlUSt = GetQueryUSt();
                    using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                    {
                        var com = new System.Data.SqlClient.SqlCommand(sqlUSt, connection);
                        connection.Open();
                        var reader = com.ExecuteReader(CommandBehavior.Default);
                        while (reader.Read())
                        {
                            int personId = reader.GetInt32(0);
                            DateTime date = reader.GetDateTime(1);
                            // Column 2 is ElsterXml from the detail table and column 3 is Jahr, in
                            // the order of GetQueryUSt's select list.
                            var elsterXml = reader.GetString(2);
                            var jahr = reader.GetInt32(3);
                            var stringKey = $"{personId},{date}";
                            if (!datensätze.Contains(stringKey))
                            {
                                datensätze.Add(stringKey);
                                // The XML is parsed as an advance VAT return of the order's year
                                // to inspect its content.
                                var fallArtBase = FallArtBase.CreateMetaInformation(Unterfallart.Umsatzsteuervoranmeldung, elsterXml, jahr);
                                // Only returns that do not show commercial use are deactivated;
                                // the key is recorded either way, so the record is not examined
                                // again.
                                if (!(fallArtBase.IstGewerblicheNutzung(elsterXml)))
                                {
                                    var log = PortalRequest.DeactivateElsterAdsByAuftragsdatum(personId, date);
                                    strLog.Add(log);
                                }

                                if (token.IsCancellationRequested)
                                {
                                    break;
                                }
                            }
                        }
                        reader.Close();
                        // Signals the end of the data collection to the portal after the second
                        // pass, also after cancellation.
                        PortalRequest.SendDatensammlungsNachrichtReorgStatus(DatensammlungStatus.Beendet, DatensammlungZusatzinfo.KeinOnboarding);

                        strLog.Add($"Korrekturlauf USt wurde am {DateTime.Now} beendet.");
                        if (!token.IsCancellationRequested)
                        {
                            File.WriteAllLines(FILE_NAME_LOG, strLog);
                        }
                        connection.Close();
                    }

                    // The finished marker is written only when neither pass was cancelled, so a
                    // cancelled run starts again next time and skips the recorded keys.
                    if (!token.IsCancellationRequested)
                    {
                        File.WriteAllLines(FILE_NAME_FINISHED, new List<string>() { "finished" });
                    }

                }, token, TaskCreationOptions.LongRunning, scheduler);

            }
            catch (Exception ex)
            {
                // Any failure, including cancellation of the awaited task, replaces the log with
                // the exception message and stack trace.
                File.WriteAllLines(FILE_NAME_LOG, new List<string>() { ex.Message, ex.StackTrace });
                return;
            }
            finally
            {
                // The key list is persisted even after a failure, so handled pairs survive; an
                // empty list leaves any old file alone.
                if (datensätze.Any())
                {
                    File.WriteAllLines(FILE_NAME_PERSONEN, datensätze);
                }
                // Deleting the lock lets a later timer tick on any workstation start again unless
                // the finished marker exists.
                File.Delete(FILE_NAME_LOCKED);
                TraceWriteLine("KorrekturGewerbeElsterShopItems -- ENDE--");
            }
        }

        /// <summary>
        /// Führt die automatische Archivierung nach DocuWare durch, falls die Ablage in der Aktenverwaltung als Option eingestellt wurde.
        /// </summary>
        private async void AutomatischeArchivierungNachDocuWare(CancellationToken token)
        {
            // Set before the work starts and reset after it ends or fails, so SendeAnArchiv can
            // tell automatic runs from button clicks.
            _blAutoArchiv = true;
            try
            {
                // The work reads the grid and the shared data context, so it runs on the UI thread.
                var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                // The scheduler comes from the synchronisation context of the timer's Elapsed
                // call, which runs on the view's thread because OnShown sets SynchronizingObject.
                await Task.Factory.StartNew(() =>
                {
                    // Alle Datensätze mit Archivstatus "Datei vorhanden, aber in DocuWare noch nicht abgelegt" suchen und an DocuWare senden.
                    var browserRows = GetOutputRows();
                    // Only rows visible in the grid are considered, so the user's filter limits
                    // what is archived automatically.
                    if (browserRows != null)
                    {
                        var auftraege = new List<Auftrag>();

                        foreach (var element in browserRows)
                        {
                            // Muss ein Auftrag sein.
                            var item = element.ListObject as Auftrag;
                            // Orders whose archive status says a file exists but is not stored yet
                            // are collected; rows of other types are ignored.
                            if (item != null && item.ArchivStatus == Auftrag.ArchivStatusEnum.InArchivSenden)
                            {
                                auftraege.Add(item);
                            }
                        }

                        if (auftraege.Any())
                        {
                            // Automatic archiving uses no index editing and no letter basket.
                            SendeAnArchiv(auftraege, false, false);
                        }
                    }
                },token, TaskCreationOptions.LongRunning, scheduler);
            }
            catch (Exception ex)
            {
                TraceWriteLine("Fehler bei der automatischen Archivierung nach DocuWare ! Beschreibung: " + ex.Message +
                                ", StackTrace: " + ex.StackTrace);
            }
            // Also reached after an exception, because the catch only traces it.
            _blAutoArchiv = false;
        }

        private string GetQueryUSt()
        {
            // Builds the USt query: persons with a Fallart 50 order in a fixed year but none in
            // the listed Fallarten that year, keeping only each person's first Fallart 50 order by
            // GesendetAm.
            StringBuilder sqlUSt = new StringBuilder();

            // Unterfallaart 50 wird in jedem Fall zur Verarbeitung genommen, sofern in dem Jahr (für den Zeitraum des Auftrags) keine Gewst-Anmeldung erfolgte.

            // teil 1
            sqlUSt.AppendLine("SELECT PersonId, GesendetAm,ElsterXml, Jahr ");
            sqlUSt.AppendLine("FROM ");
            sqlUSt.AppendLine("( ");
            // ROW_NUMBER restarts at 1 for each person in GesendetAm order; the final filter keeps
            // row 1, the earliest order.
            sqlUSt.AppendLine("SELECT ROW_NUMBER() OVER(PARTITION BY T2.PersonId ORDER BY GesendetAm) AS Rownumber ");
            sqlUSt.AppendLine(", ElsterAuftrag.PersonId ");
            sqlUSt.AppendLine(",ElsterAuftrag.GesendetAm ");
            sqlUSt.AppendLine(",ElsterAuftrag.Id ");
            sqlUSt.AppendLine(",ElsterAuftrag.Jahr ");
            sqlUSt.AppendLine("FROM ElsterAuftrag ");
            // join - teil 1
            sqlUSt.AppendLine("INNER JOIN ");
            sqlUSt.AppendLine("( "); // keine Gewst Anmeldung im jeweiligen Jahr
            sqlUSt.AppendLine("SELECT  PersonId ");
            sqlUSt.AppendLine("FROM ElsterAuftrag ");
            // EXCEPT keeps persons with a Fallart 50 order that year and removes those who also
            // have one of the listed Fallarten that year.
            sqlUSt.AppendLine("WHERE Fallart  = 50 ");
            sqlUSt.AppendLine("AND YEAR(GesendetAm) = 2017 ");
            sqlUSt.AppendLine("EXCEPT ");
            sqlUSt.AppendLine("SELECT PersonId ");
            sqlUSt.AppendLine("FROM ElsterAuftrag ");
            // Fallart - Gewst Anmeldung
            sqlUSt.AppendLine("WHERE Fallart IN (1,14,30,31,32,33,39,57,58,99)" + " AND YEAR(GesendetAm) = " + "2017 ");
            // Grouping after EXCEPT keeps one row per person for the join.
            sqlUSt.AppendLine("GROUP BY PersonId ");
            sqlUSt.AppendLine(") AS T2 ");
            // on teil 1
            sqlUSt.AppendLine("ON	T2.PersonId = ElsterAuftrag.PersonId ");
            // where teil 1
            sqlUSt.AppendLine("WHERE ElsterAuftrag.fallart IN(50) ");
            sqlUSt.AppendLine("AND YEAR(GesendetAm) = 2017 ");
            // The detail row shares the order's Id, which brings in the ElsterXml column read by
            // the correction run.
            sqlUSt.AppendLine(") AS T3 ");
            //join
            sqlUSt.AppendLine("INNER JOIN dbo.ElsterAuftragDetail ");
            //on
            sqlUSt.AppendLine("ON ElsterAuftragDetail.Id = T3.Id ");
            // erster Datensatz nach gesendetam Datum
            sqlUSt.AppendLine("WHERE T3.rownumber = 1 ");

            return sqlUSt.ToString();
        }

        private string GetQueryGewSt()
        {
            // Builds the GewSt query: for persons with a Fallart 20 or 21 order in a fixed year
            // and none of the listed Fallarten, including 50, that year, it returns the earliest
            // GesendetAm.
            StringBuilder sqlGewSt = new StringBuilder();
            //Unterfallaart 20 und 21 müssen einzeln betrachtet werden. 
            //Somit ist bei Fallart 20 und 21 jeweils Fallartunabhängig das früheste datum als Filter zu setzen 

            // teil 1
            sqlGewSt.AppendLine("SELECT ElsterAuftrag.PersonId,MIN(GesendetAm) AS GesendetAm ");
            // Outer rows are restricted to Fallart 20 and 21 in the same year before MIN is taken
            // per person.
            sqlGewSt.AppendLine("FROM ElsterAuftrag ");
            // join - teil 1
            sqlGewSt.AppendLine("INNER JOIN ");
            sqlGewSt.AppendLine("( "); // keine Gewst Anmeldung im jeweiligen Jahr
            sqlGewSt.AppendLine("SELECT PersonId ");
            sqlGewSt.AppendLine("FROM ElsterAuftrag ");
            // The inner set starts with every person who has a Fallart 20 or 21 order in the year.
            sqlGewSt.AppendLine("WHERE Fallart IN (20,21) ");
            sqlGewSt.AppendLine("AND YEAR(GesendetAm) = " +  "2017 " );
            // except
            sqlGewSt.AppendLine("Except ");
            sqlGewSt.AppendLine("SELECT PersonId ");
            sqlGewSt.AppendLine("FROM ElsterAuftrag ");
            // Fallart - Gewst Anmeldung
            sqlGewSt.AppendLine("WHERE Fallart IN (1,14,30,31,32,33,39,57,58,99,50)" + " AND YEAR(GesendetAm) = " + "2017 ");
            // Unlike the USt query, Fallart 50 is among the excluded Fallarten here.
            sqlGewSt.AppendLine("GROUP BY PersonId ");
            sqlGewSt.AppendLine(") AS T2 ");
            // on teil 1
            sqlGewSt.AppendLine("ON T2.PersonId = ElsterAuftrag.PersonId ");
            // where teil 1
            sqlGewSt.AppendLine("WHERE ElsterAuftrag.Fallart IN(20,21) ");
            sqlGewSt.AppendLine("AND YEAR(GesendetAm) = 2017 ");
            //GROUPE BY
            sqlGewSt.AppendLine("GROUP BY ElsterAuftrag.PersonId ");
            // One row per person, with PersonId in column 0 and the earliest date in column 1.
            return sqlGewSt.ToString();
        }

        /// <summary>
        /// Schickt alle Elsteraufträge, die in der Liste angegeben sind, an das konfigurierte DocuWare-System.
        /// </summary>
        /// <param name="aufträge"></param>
        public void SendeAnArchiv(List<Auftrag> aufträge, bool mitIndexPflege, bool toBasket = false)
        {
            // Stores each order's PDF, plus any attachments, in the document archive and marks the
            // order as archived when the database update succeeds.
            if (aufträge == null)
            {
                return;
            }

            foreach (var auftrag in aufträge)
            {              
                // Orders without PDF data are logged by transfer ticket and skipped; the rest of
                // the list is still processed.
                if (!auftrag.AuftragDetail.PdfDaten.HasValue())
                {
                    WacLog.Trace.TraceInformation($"Keine Pdf- Daten für Elsterauftrag mit Transferticket {auftrag.Transferticket} vorhanden.");
                    continue;
                  }

                // Client, archiving clerk and year come from the order; the temp PDF path becomes
                // the document key.
                var docuwareDocument = new Document
                {
                    ClientID = auftrag.PersonId,
                    ArchivingClerkID = auftrag.MitarbeiterId,
                    Year = auftrag.Jahr,
                };

                // temp pdf im temporären pfad anlegen.
                string tempFile = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), $"P{auftrag.PersonId}_{auftrag.Transferticket}.pdf");
                // The path is built from person id and transfer ticket, for example P17_ followed
                // by the ticket; two orders with the same person and ticket write to the same
                // file.
                docuwareDocument.Key = tempFile;
                docuwareDocument.Name = $"Elster- Erklärung {auftrag.Fallart.Description()}";
                var customData = string.Empty;

                // The period's start and end become two index fields in the custom data, joined by
                // '#'. Example: a March order gives <Zeitraum>=01.03. and <Zeitraum bis>=31.03.,
                // each followed by the order's year.
                var zeitraum = GibZeiträume(auftrag);
                var anfang = zeitraum.Item1;
                var ende = zeitraum.Item2;

                // SollbearbeitungDate anhand anderer Indexfelder
                customData += $"<Zeitraum>={anfang:dd.MM.yyyy}";
                // '#' separates the two index entries in the custom data string.
                customData += "#";
                customData += $"<Zeitraum bis>={ende:dd.MM.yyyy}";

                // Without a send time the current time is used as the archive date.
                docuwareDocument.ArchivingDate = auftrag.GesendetAm ?? DateTime.Now;
                docuwareDocument.ResponsibleClerkID = auftrag.MitarbeiterId;
                // Only the text part of the subject area is used as the register; the number is
                // ignored here.
                docuwareDocument.Register = this.GibSachgebiet(auftrag).Item2;

                // pdf schreiben
                var pdf = Encoding.Default.GetBytes(auftrag.AuftragDetail.PdfDaten);
                // The stored string is turned back into bytes with the same system code page used
                // when it was read.
                File.WriteAllBytes(tempFile, pdf);

                // anlage für docuware
                var filesToShip = new List<string>();
                filesToShip.Add(tempFile);
                // Attachments are added only when the order counts more than zero; the helper may
                // return null, in which case only the PDF is sent.
                if (auftrag.AnzahlAnlagen != null && auftrag.AnzahlAnlagen > 0)
                {
                    AnlagenHelper anlagenh = AnlagenHelper.GetAnlagenHelper(auftrag, this._ElsterContext, this);
                    if (anlagenh != null)
                    {
                        filesToShip.AddRange(anlagenh.GetAnlagen());
                    }
                }

                // The archive session is opened, used and closed per order inside this scope.
                using (Functions.GetTL())
                {
                    // Only automatic runs prepare the COM object: when its login id is empty or
                    // "0", it is set to the context's employee id.
                    if (_blAutoArchiv)
                    {
                        WacLog.Trace.TraceInformation($"Start: Instanziiere COMWrapper \"srvBS.BSGlobalClass\"...");
                        var comP = new COMWrapper("srvBS.BSGlobalClass");
                        // The login id is read twice and compared as text, so a null value, an
                        // empty string and "0" all count as not set.
                        if ((string.IsNullOrEmpty(comP.PropertyGet("BS_plMitIdLogin")?.ToString()) ||
                             comP.PropertyGet("BS_plMitIdLogin")?.ToString() == "0"))
                        {
                            comP.PropertyLet("BS_plMitIdLogin", Context?.MitId);
                        }

                        WacLog.Trace.TraceInformation(
                            $"Ende: Instanziiere COMWrapper \"srvBS.BSGlobalClass\" - BS_plMitIdLogin={comP.PropertyGet("BS_plMitIdLogin")}");
                    }
                    WacLog.Trace.TraceInformation("DocuWare instanzieren...");
                    // Each order gets its own login and logout around StoreFiles, so an exception
                    // inside leaves that order's status unchanged.
                    var docuwareHelper = new DocuwareHelper();
                    WacLog.Trace.TraceInformation("DocuWare Login...");
                    docuwareHelper.Login();
                    WacLog.Trace.TraceInformation("DocuWare StoreFiles...");
                    // Einzelne Ablage nach DocuWare
                    docuwareHelper.StoreFiles(filesToShip.ToArray(), ref docuwareDocument, customData, true, false, DocuwareHelper.StoreFilesSource.ElsterList, mitIndexPflege, toBasket);
                    WacLog.Trace.TraceInformation("DocuWare Logout...");
                    docuwareHelper.Logout();
                }

                // Archivstatus des Auftrags aktualisieren
                if (this.UpdateArchivStatus(auftrag))
                {
                    // The in-memory status and icon change only when the UPDATE touched a row, so
                    // the grid matches the database.
                    auftrag.ArchivStatus = Auftrag.ArchivStatusEnum.InArchivened;
                    auftrag.ArchivStatusImage = Elrovia.Lists.Resources.Icons.ArchivStatusDone;
                }
            }
        }


        /// <summary>
        /// setzt den Archiv-Status eines Auftrags.
        /// 1 -> Senden als Archiv möglich
        /// 2 -> im Archiv angelegt.
        /// </summary>
        /// <param name="auftrag"></param>
        /// <returns></returns>
        private bool UpdateArchivStatus(Auftrag auftrag)
        {
            // Writes archive status 2 straight through a new SQL connection, outside the Entity
            // Framework context, and reports whether any row matched the order's Id.
            int rows = 0;

            using (var connection = new SqlConnection(_ElroviaSettings.ConnectionString))
            {
                connection.Open();
                using (var command = new SqlCommand(@"UPDATE dbo.ElsterAuftrag 
                                     SET ArchivStatus = 2 
                                     WHERE Id = @p1", connection))
                {
                    command.Parameters.Add("@p1", SqlDbType.Int).Value = auftrag.Id;
                    rows = command.ExecuteNonQuery();
                }
            }
            // False when no row has this Id, for example after the order was deleted meanwhile.
            return rows > 0;
        }

        private Tuple<int, string> GibSachgebiet(Auftrag auftrag)
        {
            // Maps the fallart to a subject-area pair of number and name; SendeAnArchiv uses only
            // the name as the archive register.
            switch (auftrag.Fallart)
            {
                case Unterfallart.Einkommensteuererklärung:
                case Unterfallart.EinkommensteuererklärungsVorauszahlung:
                    return new Tuple<int, string>(4800, "Jahresabschluss");

                case Unterfallart.Einkommensteuervorauszahlung:
                case Unterfallart.Einkommensteuererstattung:
                case Unterfallart.Steuererstattung:
                    return new Tuple<int, string>(104, "Einkommensteuer");

                case Unterfallart.Kapitalertragsteuer:
                    return new Tuple<int, string>(111, "Kapitalertragsteuer");

                case Unterfallart.Gewerbesteuererklärung:
                case Unterfallart.Gewerbesteuererklärungsinfo:
                    return new Tuple<int, string>(103, "Gewerbesteuer");

                case Unterfallart.Körperschaftsteuererklärung:
                case Unterfallart.KöStErklärungTpflEBil:
                case Unterfallart.KöStErklärungBeendigungKStPfl:
                case Unterfallart.KstErklärungNichtUnternehmen:
                case Unterfallart.KöstErklärungÖffentRechtlichUnternehmen:
                    return new Tuple<int, string>(102, "Körperschaftsteuer");

                case Unterfallart.Umsatzsteuervoranmeldung:
                case Unterfallart.DauerfristverlängerungUSt:
                    return new Tuple<int, string>(101, "Umsatzsteuer");

                case Unterfallart.ZusammenfassendeMeldung:
                case Unterfallart.Umsatzsteuererklärung:
                    return new Tuple<int, string>(3500,"Finanzbuchhaltung");

                case Unterfallart.Gewinnfeststellungserklärung:
                case Unterfallart.Feststellungserklärung:
                    return new Tuple<int, string>(110, "Ges. und einh. Gewinnfeststellung");

                case Unterfallart.SonstigeErklärungen:
                    return new Tuple<int, string>(6002, "Sonstige Erklärungen und Anträge");

                // Standard yields an empty register name.
                case Unterfallart.Standard:
                    return new Tuple<int, string>(0, string.Empty);

                default:
                    // Any fallart not listed falls back to the general tax subject area.
                    return new Tuple<int, string>(100, "Steuern");
            }
        }

        /// <summary>
        /// Imports orders created through the portal's online tax service: each becomes a new
        /// queued Auftrag, is saved at once, optionally gets a post book entry, and all imported
        /// messages are confirmed to the portal at the end.
        /// </summary>
        private void GetElsterAuftraegeOnlineSteuer()
        {
            TraceWriteLine("Prüfe todebug.ini");

            // hier darf nix initialisiert werden.
            var tooIni = new IniFileWrapper(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DORRINEX", "todebug.ini"));

            // Setting noelsteronline=1 in todebug.ini skips the import completely.
            var sValue = tooIni.GetIniValue("debug", "noelsteronline");
            if (sValue.HasValue() && sValue.Equals("1"))
            {
                TraceWriteLine("Verbeitung der ElsteraufträgeOnlineSteuer wird unterdrückt");
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Uses the same person id rule as the answer fetch, so a central file imports
                // orders for all persons.
                var elsterAuftraege = GetAufträgeOnlineSteuer();
                var TYP_ELSTERAUFTRAG = TypSteuerpflicht.DatenAusExternemService;

                var nachrichten = new List<IElsterAuftrag>();
                foreach (var portalElsterAuftrag in elsterAuftraege)
                {
                    // Entries without a client id are skipped and not confirmed, so the portal
                    // returns them again on the next import.
                    if (!portalElsterAuftrag.IdMandant.HasValue)
                    {
                        WacLog.Trace.TraceInformation("Elsterauftrag konnte nicht angelegt werden. MandantId is null");
                        continue;
                    }

                    int personId = portalElsterAuftrag.IdMandant.Value;
                    // The logged-in employee is the fallback when the portal entry names no
                    // employee.
                    int mitarbeiterId = Context.MitId;
                    if (portalElsterAuftrag.IdMitarbeiter.HasValue)
                    {
                        mitarbeiterId = portalElsterAuftrag.IdMitarbeiter.Value;
                    }
                    else
                    {
                        WacLog.Trace.TraceInformation($"MitarbeiterId is null. Es wird der angemeldete Mitarbeiter verwendet MitarbeiterId:{Context.MitId}");
                    }

                    // The customer element is parsed twice: once for message id and transfer
                    // ticket, once for the tax data itself.
                    var metaDaten = new AdsAntwortWrapper(XElement.Parse(portalElsterAuftrag.KundeElement));
                    var onlineAuftrag = new RConnect.Definitions.WebTaxParser(XElement.Parse(portalElsterAuftrag.KundeElement));
                    var dbContext = Services.Get<Elrovia.Framework.Library.Services.Database>();
                    var masterDatas = new Elrovia.Data.Cache.MasterDatas(dbContext, personId, 0, mitarbeiterId);
                    var mandantData = masterDatas.Clients;
                    int kanzleiId = 0;
                    // The office id is the person itself if that person is an office, otherwise
                    // the office of the client. Without client master data or office it stays 0.
                    var mandantIstKanzlei = IstKanzlei(personId);
                    if (mandantData != null)
                    {
                        if (mandantIstKanzlei)
                        {
                            kanzleiId = personId;
                        }
                        else
                        {
                            kanzleiId = mandantData.Client.Office?.ID ?? 0;
                        }
                    }

                    WacLog.Trace.TraceInformation($"Elsterauftrag für PersonIdNr:{personId} anlegen.");
                    var elsterAuftrag = new Auftrag();
                    elsterAuftrag.PersonId = personId;
                    // Imported orders start as queued, so the next portal answer with an interim
                    // confirmation can move them on to waiting.
                    elsterAuftrag.Status = Status.DatenübertragungWarteschlange;
                    elsterAuftrag.Anlagennummer = 1;

                    // The parser supplies the XML as bytes; it is stored as UTF-8 text.
                    elsterAuftrag.AuftragDetail = new AuftragDetail() { ElsterXml = Encoding.UTF8.GetString(onlineAuftrag.ElsterXml) };
                    elsterAuftrag.BearbeitetAm = portalElsterAuftrag.PortaldatenMetadaten.Erstellung;
                    elsterAuftrag.Berichtigt = false;
                    elsterAuftrag.BescheidAngefordert = false;
                    // The parser's numeric fallart is cast directly to Unterfallart, so both must
                    // use the same numbering.
                    elsterAuftrag.Fallart = (Unterfallart)onlineAuftrag.Unterfallart;
                    elsterAuftrag.Jahr = onlineAuftrag.Year;
                    elsterAuftrag.MitarbeiterId = mitarbeiterId;
                    // DocumentId 0 means no file is linked; BenachrichtigeAkte skips such orders.
                    elsterAuftrag.DocumentId = 0;
                    elsterAuftrag.DFV = false;
                    elsterAuftrag.KanzleiId = kanzleiId;
                    // The message id becomes the order's Guid, which later answers and protocols
                    // use to find this order.
                    elsterAuftrag.Guid = metaDaten.MeldungsId;
                    elsterAuftrag.TypSteuerpflicht = TYP_ELSTERAUFTRAG;
                    elsterAuftrag.Transferticket = metaDaten.Transferticket;
                    elsterAuftrag.Signaturtyp = Signaturtypen.ElsterSoftwarezertifikat;
                    elsterAuftrag.Steuernummer = onlineAuftrag.Steuernummer;
                    elsterAuftrag.Testfall = onlineAuftrag.IsTestfall;
                    elsterAuftrag.Kurzname = masterDatas.Clients.Client.Kurzname;
                    elsterAuftrag.Nummer = masterDatas.Clients.Client.PersonalData.Number;

                    // Der Betreff darf nicht mehr als 255 Zeichen lang sein. Sonst Exception in der Elsteraufträge.
                    elsterAuftrag.Betreff = portalElsterAuftrag.PortaldatenMetadaten.Betreff.GetSubstring(255);
                    
                    elsterAuftrag.EricVersion = onlineAuftrag.EricVersion;
                    elsterAuftrag.Zeitraum = SequenceTypes.NullJahr;
                    elsterAuftrag.FinanzamtNr = onlineAuftrag.FinanzamtsNummer;
                    elsterAuftrag.BereitgestelltAm = portalElsterAuftrag.PortaldatenMetadaten.Erstellung;
                    // Provided, processed and sent times all take the portal's creation time.
                    elsterAuftrag.GesendetAm = portalElsterAuftrag.PortaldatenMetadaten.Erstellung;

                    // Saved per order, so orders already imported stay in the database if a later
                    // entry throws.
                    _ElsterContext.Aufträge.Add(elsterAuftrag);
                    _ElsterContext.SaveChanges();
                    // Only entries that were actually saved are confirmed.
                    nachrichten.Add(portalElsterAuftrag);

                    var finanzamt = masterDatas.TaxOffices.FindbyNumber(onlineAuftrag.FinanzamtsNummer);
                    var finanzamtName = finanzamt?.Name;
                    var aktenoptionenElster = _AktenoptionenElster.Value;
                    var util = _Utilities.Value;
                    // The file options decide per fallart whether a post book entry is created;
                    // the tax office name is null when the number is not found.
                    if (aktenoptionenElster.SollPostbucheintragErzeugen(elsterAuftrag.Fallart))
                    {
                        util.ErzeugePostbucheintrag(dbContext, 
                            personId, 
                            portalElsterAuftrag.PortaldatenMetadaten.Erstellung, 
                            onlineAuftrag.FinanzamtsNummer, 
                            finanzamtName, 
                            onlineAuftrag.Aktenzeichen, 
                            kanzleiId,
                            mitarbeiterId, 
                            onlineAuftrag.Year, 
                            portalElsterAuftrag.PortaldatenMetadaten.Betreff, 
                            mandantIstKanzlei, 
                            Cache.Employees.DefaultEmployee.ID);
                    }
                }
                // One confirmation call for all imported entries; only ApplicationException is
                // caught below, other exceptions leave the method before this call.
                PortalRequest.SetElsterAuftragVerarbeitet(nachrichten);
            }
            catch (ApplicationException ex)
            {
                TraceWriteLine(ex.Message);
                MessageBox.Show(ex.Message);
            }
            finally
            {
                TraceWriteLine("ENDE Nachrichtverarbeitung Elster- Auftragsliste");
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Liefert eine instanz zur Verfügung
        /// </summary>
        /// <returns></returns>
        private Controller.Utilities InitUtilities()
        {
            // Reading _AktenoptionenElster.Value here makes the utilities share the same options
            // object.
            return new Controller.Utilities(_ElroviaSettings, _AktenoptionenElster.Value);
        }

        /// <summary>
        /// Liefer ein Optionholer zurück!
        /// </summary>
        /// <returns></returns>
        private Data.AktenoptionenElster InitAktenoptionenElster()
        {
            // Needs Context.MitId, so the lazy value must not be read before the context
            // information is in Items.
            return new Data.AktenoptionenElster(_ElroviaSettings, this.Context.MitId);
        }

        private List<IElsterAuftrag> GetAufträgeOnlineSteuer()
        {
            // Fetches orders with processing status Ok for the same person id the answer fetch
            // uses.
            return PortalRequest.GetElsterAuftraege(NachrichtenVerarbeitungsstatus.Ok, GetPersonIdForPortalRequest());
        }

        /// <summary>
        /// Zeigt die MeldungsIds an und legt sie im Clipboard ab.
        /// </summary>
        /// <param name="items"></param>
        public void MeldungsIdsAnzeigen(List<Auftrag> items)
        {
            // One Guid per line in the order of the selected items.
            StringBuilder meldungsIds = new StringBuilder();
            foreach (var auftrag in items)
            {
                meldungsIds.AppendLine(auftrag.Guid.ToString());
            }

            // The clipboard gets only the ids, before the notice text is appended.
            Clipboard.Clear();
            Clipboard.SetText(meldungsIds.ToString());
            // The message box shows the ids followed by a blank line and the note that they were
            // copied.
            meldungsIds.AppendLine(Environment.NewLine);
            meldungsIds.AppendLine("Die MeldungsIds wurden in die Zwischenablage kopiert");
            MessageBox.Show(meldungsIds.ToString(), "MeldungsIds");
        }

        /// <summary>
        /// Sende das Dokument eines Auftrags an die OneClick-Dokumente.
        /// </summary>
        /// <param name="auftrag"></param>
        public void SendeAnOneClickDokumente(Auftrag auftrag)
        {
            // The release category defaults to 100; listed fallarten get their own category, and
            // every other fallart keeps the default.
            int freigabenKategorie = 100;
            switch (auftrag.Fallart)
            {
                case Unterfallart.Einkommensteuervorauszahlung:
                case Unterfallart.Einkommensteuererstattung:
                case Unterfallart.Steuererstattung:
                case Unterfallart.EinkommensteuerAnpassungVorauszahlung:
                    freigabenKategorie = 104;
                    break;
                case Unterfallart.Körperschaftsteuererklärung:
                case Unterfallart.KstErklärungNichtUnternehmen:
                    freigabenKategorie = 102;
                    break;
                case Unterfallart.Gewerbesteuererklärung:
                case Unterfallart.Gewerbesteuererklärungsinfo:
                    freigabenKategorie = 103;
                    break;
                case Unterfallart.Gewinnfeststellungserklärung:
                case Unterfallart.Feststellungserklärung:
                    freigabenKategorie = 110;
                    break;
                case Unterfallart.Umsatzsteuervoranmeldung:
                    freigabenKategorie = 101;
                    break;
            }

            // feststellen, was der zeitraum ist.
            Tuple<DateTime, DateTime> zeitraum = GibZeiträume(auftrag);
            // The period and the description ("Elsterprotokoll", fallart description and year) are
            // sent with the portal init call.
            string beschreibung = GetOneClickDescription(auftrag);

            // Auftrag beim Portal melden.
            WacLog.Trace.TraceInformation("Sende Auftrag an OneCLick - " + beschreibung);
            // The init call announces the transfer for the person, category and period; a false
            // result stops before any file is written.
            var result = PortalRequest.SendToAuswertungOnlineInit(auftrag.PersonId, beschreibung, freigabenKategorie, zeitraum.Item1, zeitraum.Item2);
            if (result == false)
            {
                WacLog.Trace.TraceInformation($"OneClick Init: Ergebnis{result}");
                return; // abbrechen falls nicht erfolgreich.
            }

            //Transferfiles
            var transferFiles = GetTransferFiles(auftrag, beschreibung);

            // Dateien versenden.
            result = PortalRequest.SendToAuswertungOnline(auftrag.PersonId, transferFiles, true);
            // The result of the file transfer is only traced, not shown to the user.
            WacLog.Trace.TraceInformation($"Dateien an OneClick senden. Ergebnis:{result}");
        }

        /// <summary>
        /// Legt das Pdf eines Auftrags als Transferdatei an.
        /// </summary>
        /// <param name="auftrag"></param>
        private List<TransferFileInfo> GetTransferFiles(Auftrag auftrag, string description)
        {
            // Without PDF data the user is told and an empty list is returned, so no file is
            // written.
            if (!auftrag.AuftragDetail.PdfDaten.HasValue())
            {
                var noPdf = $"Ausgewählter Auftrag {auftrag.Id} enthält kein Pdf.";
                WacLog.Trace.TraceInformation(noPdf);
                MessageBox.Show(noPdf);
                return new List<TransferFileInfo>();
            }

            // Uses the same system code page as the protocol import, which stored the PDF as a
            // string.
            var pdf = Encoding.Default.GetBytes(auftrag.AuftragDetail.PdfDaten);

            // temp pdf im temporären pfad anlegen.
            var tempFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $"P{auftrag.PersonId}_{auftrag.Transferticket}.pdf");
            // The file goes into the local application data folder and is not deleted here, so it
            // stays after the transfer.
            File.WriteAllBytes(tempFile, pdf);

            var transferFiles = new List<TransferFileInfo>();
            transferFiles.Add(new TransferFileInfo(tempFile, description));
            return transferFiles;
        }

        /// <summary>
        /// Holt den Sammelzeitraum des Auftrags.
        /// </summary>
        /// <param name="auftrag"></param>
        /// <returns></returns>
        private Tuple<DateTime, DateTime> GibZeiträume(Auftrag auftrag)
        {
            // Maps the order's period and year to first and last day; an unknown period throws
            // ArgumentOutOfRangeException.
            DateTime anfangZeitraum;
            DateTime endeZeitraum;

            switch (auftrag.Zeitraum)
            {
                case SequenceTypes.Januar:
                case SequenceTypes.Februar:
                case SequenceTypes.März:
                case SequenceTypes.April:
                case SequenceTypes.Mai:
                case SequenceTypes.Juni:
                case SequenceTypes.Juli:
                case SequenceTypes.August:
                case SequenceTypes.September:
                case SequenceTypes.Oktober:
                case SequenceTypes.November:
                case SequenceTypes.Dezember:
                    // The month cases cast the enum to int and use it as the month number, so
                    // Januar to Dezember must equal 1 to 12.
                    anfangZeitraum = new DateTime(auftrag.Jahr, (int)auftrag.Zeitraum, 1).Date;
                    // Last day of the month: first day, plus one month, minus one day. For Februar
                    // this gives the 29th in a leap year and the 28th otherwise.
                    endeZeitraum = new DateTime(auftrag.Jahr, (int)auftrag.Zeitraum, 1).AddMonths(1).AddDays(-1).Date;
                    break;

                // NullJahr and Jahr both cover the whole calendar year, 1 January to 31 December.
                case SequenceTypes.NullJahr:
                case SequenceTypes.Jahr:
                    anfangZeitraum = new DateTime(auftrag.Jahr, 1, 1).Date;
                    endeZeitraum = new DateTime(auftrag.Jahr, 12, 31).Date;
                    break;

                case SequenceTypes.ERster_Qu:
                    anfangZeitraum = new DateTime(auftrag.Jahr, 1, 1).Date;
                    endeZeitraum = new DateTime(auftrag.Jahr, 3, 31).Date;
                    break;

                case SequenceTypes.ZWeiter_Qu:
                    anfangZeitraum = new DateTime(auftrag.Jahr, 4, 1).Date;
                    endeZeitraum = new DateTime(auftrag.Jahr, 6, 30).Date;
                    break;

                case SequenceTypes.DRitter_Qu:
                    anfangZeitraum = new DateTime(auftrag.Jahr, 7, 1).Date;
                    endeZeitraum = new DateTime(auftrag.Jahr, 9, 30).Date;
                    break;

                case SequenceTypes.FVierter_Qu:
                    anfangZeitraum = new DateTime(auftrag.Jahr, 10, 1).Date;
                    endeZeitraum = new DateTime(auftrag.Jahr, 12, 31).Date;
                    break;

                // This range runs from 1 January to the day before 1 March, which is the 28th or
                // 29th of February depending on the year.
                case SequenceTypes.QQuartalJanuarFebruarMärz:
                    anfangZeitraum = new DateTime(auftrag.Jahr, 1, 1).Date;
                    endeZeitraum = new DateTime(auftrag.Jahr, 3, 1).AddDays(-1).Date;
                    break;

                case SequenceTypes.QQuartalAprilMai:
                    anfangZeitraum = new DateTime(auftrag.Jahr, 4, 1).Date;
                    endeZeitraum = new DateTime(auftrag.Jahr, 5, 31).Date;
                    break;

                case SequenceTypes.QQuartalJuliAugust:
                    anfangZeitraum = new DateTime(auftrag.Jahr, 7, 1).Date;
                    endeZeitraum = new DateTime(auftrag.Jahr, 8, 31).Date;
                    break;

                case SequenceTypes.QQuartalOktoberNovember:
                    anfangZeitraum = new DateTime(auftrag.Jahr, 10, 1).Date;
                    endeZeitraum = new DateTime(auftrag.Jahr, 11, 30).Date;
                    break;
                // Any other period value, including values missing from this switch, throws.
                default: throw new ArgumentOutOfRangeException(nameof(auftrag.Zeitraum), auftrag.Zeitraum, null);
            }

            return new Tuple<DateTime, DateTime>(anfangZeitraum, endeZeitraum);
        }

        /// <summary>
        /// Sende das Dokument eines Auftrags als OneClick-Kommunkation.
        /// </summary>
        /// <param name="auftrag"></param>
        public void SendeAlsOneClickKommunikation(Auftrag auftrag)
        {
            string beschreibung = GetOneClickDescription(auftrag);
            var transferFiles = GetTransferFiles(auftrag, beschreibung);

            // Dateien versenden.
            bool isSuccess = false;
            // Nothing is sent when GetTransferFiles returned an empty list, and the trace then
            // shows false.
            if(transferFiles.Any())
            {
                isSuccess = PortalRequest.SendToPortalnachricht(auftrag.PersonId, beschreibung, transferFiles, true, false);
            }
            WacLog.Trace.TraceInformation($"Dateien als OneClick-Kommunikation senden. Ergebnis:{isSuccess}");
        }

        private string GetOneClickDescription(Auftrag auftrag)
        {
            // Used as both the portal description and the transfer file description, for example
            // "Elsterprotokoll" followed by the fallart description and the year.
            return $"Elsterprotokoll {auftrag.Fallart.Description()} {auftrag.Jahr}";
        }
    }
}
