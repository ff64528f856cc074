/*
 * Shows ELSTER jobs (Auftrag records) in a two-level grid and drives the commands that act on
 * them. On construction it loads the jobs from the Entity Framework context, filtered by the work
 * item's file type, person, year, status and case type. It then groups them: in-progress and
 * foreign-signature jobs become top-level rows, and every other job is hung under the first
 * top-level row the comparer calls equal, or becomes a top-level row itself. Row events from the
 * view and property changes from the connection manager all lead to UpdateCommands, which
 * re-evaluates which commands are enabled. Command handlers, bound by name, read the active or
 * selected rows, check access through the work item and delegate display, sending, archiving and
 * deletion to it. Refresh reloads tracked entities and rebuilds the source, and Dispose detaches
 * everything the constructor attached.
 */
namespace Elrovia.Elster.Versendeliste.ElsterView
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data.Entity;
	using System.Data.Entity.Infrastructure;
	using System.Drawing;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Text;
	using System.Windows.Forms;

	using Basis.DataLayer.Cda;
	using Basis.Tools;
	using Basis.Windows.Forms;
	using Basis.Windows.Forms.Browser;

	using Microsoft.Practices.CompositeUI;
	using Microsoft.Practices.CompositeUI.Commands;
	using Microsoft.Practices.CompositeUI.SmartParts;

	using Elrovia.Elster.MicroKernel;
	using Elrovia.Elster.MicroKernel.Contract;
	using Elrovia.Elster.Versendeliste.Data.DataContract;
	using Elrovia.Elster.Versendeliste.Interfaces;
	using Elrovia.Elster.Versendeliste.Constants;
	using Elrovia.Elster.Versendeliste.Controller.Helpers;
	using Elrovia.Kernel;
	using Elrovia.Kernel.Services;
	using Elrovia.Lists.Resources;
	using Elrovia.Framework.Resources;
	using System.Data.Entity.Core.Objects;
	using System.Data.SqlClient;
	using Elrovia.Print;
	using System.Xml;
	using System.Data;
	using Elrovia.Elster.Versendeliste.Anlagenhelper;
	using WorkItem = Elrovia.Elster.Versendeliste.WorkItem;

	/// <summary>
	/// Klasse zur Steuerung der Elster View.
	/// </summary>
	internal class ElsterModel : IElsterModel, IDisposable
	{
		private ConnectionManager _ConnectionManager;
		private WorkItem _WorkItem;
		private IElsterView _View;
		private readonly Operator _Operator;
		/// <summary>
		/// Grid source built by LadeDaten from the grouped job list; it is replaced on every reload
		/// and exposed through IElsterModel.DataSource.
		/// </summary>
		private DataGridSourceHierarchical _Datasource;
		private ElsterContext _ElsterContext;
		/// <summary>
		/// Cached result of the archive-link lookup; null until HatArchivAnbindung first queries
		/// it, then fixed for the model's lifetime.
		/// </summary>
		private bool? _HatArchivAnbindung;

		/// <summary>
		/// Flat list of every job from the last load, before grouping; the grid itself is bound to
		/// the grouped list in _Datasource.
		/// </summary>
		public List<Auftrag> Aufträge { get; private set; }

		/// <summary>
		/// Initializes a new instance of the ElsterModel class.
		/// </summary>
		/// <param name="view">Presentation der View.</param>
		/// <param name="elsterOp">Operator an ERiC.</param>
		/// <param name="workItem">WorkItem.</param>
		/// <param name="elsterContext">Elster DataContext.</param>
		/// <param name="connectionManager">ConnectionManager.</param>
		public ElsterModel(IElsterView view, Operator elsterOp, Microsoft.Practices.CompositeUI.WorkItem workItem, ElsterContext elsterContext, ConnectionManager connectionManager)
		{
			_View = view;
			// The as-cast yields null if the passed work item is not the module's own WorkItem
			// type; LadeDaten reads from it immediately below.
			_WorkItem = workItem as WorkItem;
			_Operator = elsterOp;
			_ElsterContext = elsterContext;
			_ConnectionManager = connectionManager;

			// Loading happens before the view is wired up, so _Datasource already exists when the
			// view receives the model and starts binding.
			LadeDaten();

			if (view != null)
			{
				// Attached before Model is assigned, so a layout event raised during the
				// assignment still reaches ConfigureBand.
				view.InitializeLayout += InitializeLayout;
				view.Model = this;

				view.ActiveRowChanged += this.ActiveRowChanged;
				view.SelectedRowsChanged += this.SelectedRowsChanged;
				view.RowDoubleClick += View_RowDoubleClick;

				// Sets the command states and status text once up front, because no row or
				// connection event has fired yet.
				UpdateCommands();
				SetStatusInformation();
			}

			// Subscribed even when there is no view; the handler checks _View itself before
			// touching the UI.
			_ConnectionManager.PropertyChanged += ConnectionManagerPropertyChanged;
		}

		/// <summary>
		/// Picks an action by the job's status: Fertig and Ausgabe jobs open their stored PDF,
		/// DokumenteEingecheckt jobs open the PDF if one is stored and the print preview otherwise,
		/// NichtGesendet jobs show the error information, and every other status opens the preview.
		/// Access is checked in every branch except NichtGesendet, where OnShowFehlerprotokoll
		/// performs the check itself.
		/// </summary>
		private void View_RowDoubleClick(object sender, DataGridRowEventArgs e)
		{
			Auftrag auftrag = e.Row.ListObject as Auftrag;

			if (auftrag == null)
			{
				return;
			}

			switch (auftrag.Status)
			{
				case Status.Fertig:
				case Status.Ausgabe:
					if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
					{
						return;
					}

					// The PDF is stored as a string, and Encoding.Default turns it back into
					// bytes, so it only round-trips if it was written with the same encoding.
					_WorkItem.ZeigeKomprimierteErklärung(new List<byte[]> { System.Text.Encoding.Default.GetBytes(auftrag.AuftragDetail.PdfDaten) });
					break;
				case Status.DokumenteEingecheckt:

					if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
					{
						return;
					}

					if (!string.IsNullOrEmpty(auftrag.AuftragDetail.PdfDaten))
					{
						_WorkItem.ZeigeKomprimierteErklärung(new List<byte[]> { System.Text.Encoding.Default.GetBytes(auftrag.AuftragDetail.PdfDaten) });
						break;
					}

					_WorkItem.ZeigeDruckvorschau(auftrag);
					break;
				case Status.NichtGesendet:
					// The row event is passed on, but OnShowFehlerprotokoll ignores it and reads
					// the active row, assuming the double-clicked row is also the active one.
					OnShowFehlerprotokoll(sender, e);
					break;
				default:

					if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
					{
						return;
					}

					// OnShowPreviewClicked likewise works on the active row rather than on e.Row.
					OnShowPreviewClicked(sender, e);
					break;
			}
		}

		/// <summary>
		/// Shows the most detailed error information that exists, in this order: the return XML,
		/// then the server XML, then the error text in a message box. If all three are empty,
		/// nothing is shown.
		/// </summary>
		private void OnShowFehlerprotokoll(object sender, DataGridRowEventArgs dataGridRowEventArgs)
		{
			Auftrag auftrag = AktuellerAuftrag();

			if (auftrag == null)
			{
				return;
			}

			if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
			{
				return;
			}

			if ((string.IsNullOrEmpty(auftrag.AuftragDetail.RueckgabeXml) == false))
			{
				var xmlViewer = new Versendeliste.XmlView.XmlViewer { XmlData = auftrag.AuftragDetail.RueckgabeXml };
				// The viewer is shown non-modally with the view's control as owner, so the list
				// stays usable while it is open.
				xmlViewer.Show((Control)_View);
			}
			else
			{
				if ((string.IsNullOrEmpty(auftrag.AuftragDetail.ServerXml) == false))
				{
					var xmlViewer = new Versendeliste.XmlView.XmlViewer { XmlData = auftrag.AuftragDetail.ServerXml };
					xmlViewer.Show((Control)_View);
				}
				else
				{
					if ((string.IsNullOrEmpty(auftrag.EricFehlertext) == false))
					{
						MessageBox.Show(auftrag.EricFehlertext, "Fehler");
					}
				}
			}
		}

		/// <summary>
		/// Writes "title (state)" to the status service, where state is the resource text looked up
		/// under the connection state's enum name; for example, title T and state Online give "T ("
		/// plus the Online resource text plus ")". Nothing happens when no status service is
		/// registered.
		/// </summary>
		private void SetStatusInformation()
		{
			if (this.StatusInformation != null)
			{
				StatusInformation.StatusText = string.Format("{0} ({1})", _WorkItem.SmartPartInfo.Title, Elrovia.Elster.MicroKernel.Resources.ResourceManager.GetString(_ConnectionManager.State.ToString()));
			}
		}

		private void ActiveRowChanged(object sender, EventArgs e)
		{
			UpdateCommands();
		}

		/// <summary>
		/// Invoke runs the update on the thread that owns the view's control and waits for it to
		/// finish, so the connection manager can raise this event from any thread.
		/// </summary>
		private void ConnectionManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_View != null)
			{
				((Control)_View).Invoke(new MethodInvoker(() =>
				{
					UpdateCommands();
					SetStatusInformation();
				}));
			}
		}

		/// <summary>
		/// Band 0 holds the top-level jobs and band 1 their history children. The child band loses
		/// its filter row and headers, and it gets the same column setup only when it actually has
		/// columns.
		/// </summary>
		private void InitializeLayout(object sender, InitializeLayoutEventArgs e)
		{
			BandObject band = e.Bands[0];

			ConfigureBand(band);
			if (e.Bands.Count > 1)
			{
				var historicBand = e.Bands[1];
				historicBand.Name = "ElsterHistoric";
				historicBand.ShowFilterRow = false;
				historicBand.ShowColumnHeaders = false;
				if (historicBand.Columns.Count > 0)
				{
					this.ConfigureBand(historicBand);
				}
			}
			// Hands the work item's view handler, and any saved view layout, to the grid after the
			// columns have been configured.
			e.ViewHandler = _WorkItem.ViewHandler;
			if (_WorkItem.CurrentViewProperty != null)
			{
				_View.CurrentViewStream = _WorkItem.CurrentViewProperty.Value;
			}
		}

		/// <summary>
		/// Configures the job columns by name: drop-downs, visibility, captions, widths and date
		/// formats. Every column name used here must exist in the band. Afterwards it builds a
		/// temporary grid over _Datasource to walk all rows, nested ones included, and sets the
		/// archive icon for jobs whose archiving is in progress or done.
		/// </summary>
		private void ConfigureBand(BandObject band)
		{
			// The description lists of the three enums feed the Key/Value drop-downs below, so the
			// grid shows each enum value's description instead of its raw value.
			var typInformation = Basis.Tools.EnumExtension.EnumExtensions.GetDescriptionMembers<Unterfallart>();

			var statusInformation = Basis.Tools.EnumExtension.EnumExtensions.GetDescriptionMembers<Status>();

			var zeitraumInformation = Basis.Tools.EnumExtension.EnumExtensions.GetDescriptionMembers<SequenceTypes>();

			band.Name = "Elster";
			// Test jobs get a translucent gray background (alpha 100 out of 255).
			band.AppearanceRules.Add(new AppearanceRuleCellValue("Testfall", bool.TrueString) { BackColor = Color.FromArgb(100, Color.Gray) });

			band.AppearanceRules.Add(new ElsterStatusValidationRule("StatusObject", "Status"));

			band.Columns["Fallart"].Extension = new ColumnDropDownExtension(typInformation, "Key", "Value");
			band.Columns["MitarbeiterId"].Hidden = true;
			band.Columns["KanzleiId"].Hidden = true;

			band.Columns["Status"].Extension = new ColumnDropDownExtension(statusInformation, "Key", "Value");
			band.Columns["Zeitraum"].Extension = new ColumnDropDownExtension(zeitraumInformation, "Key", "Value");
			band.Columns["EricFehlercode"].Visible = false;
			band.Columns["EricFehlertext"].Visible = false;
			band.Columns["PersonId"].Visible = false;
			band.Columns["DocumentId"].Visible = false;
			band.Columns["AuftragDetail"].Visible = false;
			band.Columns["EricFehlercode"].Hidden = true;
			band.Columns["EricFehlertext"].Hidden = true;
			band.Columns["PersonId"].Hidden = true;
			band.Columns["DocumentId"].Hidden = true;
			band.Columns["AuftragDetail"].Hidden = true;
			band.Columns["HistoryObjects"].Hidden = true;
			band.Columns["Guid"].Hidden = true;

			band.Columns["GesendetAm"].Text = "Gesendet am";
			// Joins the current culture's short date and long time patterns; under de-DE this
			// gives, for example, dd.MM.yyyy HH:mm:ss.
			band.Columns["GesendetAm"].Format = string.Format("{0} {1}", CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
			band.Columns["GesendetAm"].Alignment = HorizontalAlignment.Left;
			band.Columns["BearbeitetAm"].Text = "Bearbeitet am";
			band.Columns["BearbeitetAm"].Format = string.Format("{0} {1}", CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
			band.Columns["BearbeitetAm"].Alignment = HorizontalAlignment.Left;

			band.Columns["TypSteuerpflicht"].Text = "Steuerpflicht";
			band.Columns["Anlagennummer"].Text = "Anlage";
			band.Columns["BescheidAngefordert"].Text = "Bescheid";
			band.Columns["EricVersion"].Hidden = true;
			band.Columns["BelegeWerdenNachgereicht"].Text = "Belege";
			band.Columns["VersandGesperrt"].Text = "Versandsperre";
			band.Columns["Telenummer"].Text = "TeleNr";

			band.Columns["Fallart"].Width = 180;
			band.Columns["Nummer"].Width = 50;
			band.Columns["Jahr"].Width = 40;
			band.Columns["Zeitraum"].Width = 60;
			band.Columns["Telenummer"].Width = 50;
			band.Columns["Anlagennummer"].Width = 50;
			band.Columns["Berichtigt"].Width = 60;
			band.Columns["BescheidAngefordert"].Width = 60;
			band.Columns["BelegeWerdenNachgereicht"].Width = 50;
			band.Columns["Testfall"].Width = 50;
			band.Columns["Signaturtyp"].Width = 50;
			band.Columns["DFV"].Width = 40;
			band.Columns["BearbeitetAm"].Width = 130;
			band.Columns["GesendetAm"].Width = 130;

			band.Columns["BereitgestelltAm"].Text = "ADS bereitgestellt am";
			band.Columns["BereitgestelltAm"].Format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
			band.Columns["BereitgestelltAm"].Alignment = HorizontalAlignment.Left;
			band.Columns["BereitgestelltAm"].Width = 130;

			band.Columns["ArchivStatusImage"].Text = "Archivstatus";
			band.Columns["ArchivStatus"].Hidden = true;

			// The temporary grid is bound to the same source only to enumerate its rows, and it is
			// disposed when the method returns.
			using var dataGrid = new Basis.Windows.Forms.Browser.DataGridView
			{
				DataSource = _Datasource
			};

			var rows = _WorkItem.GetRowsRecursively(dataGrid.Rows);
			foreach (var row in rows)
			{
				var cell = row.Cells["ArchivStatus"].Value;
				// Only rows whose ArchivStatus cell holds the enum are touched; for None and any
				// other value the icon cell is left as it is.
				if (cell is Auftrag.ArchivStatusEnum archiveStatus)
				{
					switch (archiveStatus)
					{
						case Auftrag.ArchivStatusEnum.None:
							continue;
						case Auftrag.ArchivStatusEnum.InProgress:
							row.Cells["ArchivStatusImage"].Value = Elrovia.Lists.Resources.Icons.ArchivStatusInProgress;
							continue;
						case Auftrag.ArchivStatusEnum.Done:
							row.Cells["ArchivStatusImage"].Value = Elrovia.Lists.Resources.Icons.ArchivStatusDone;
							continue;
						default:
							continue;
					}
				}
			}
		}

		/// <summary>
		/// Reads the optional status and case-type filters, runs the matching query and builds the
		/// grouped list. First come all InArbeit or SignaturanbringungFremderSteuerfall jobs as
		/// parents, newest BearbeitetAm first. Then every other job follows, newest GesendetAm
		/// first, either attached under an equal parent or added at top level. For example, a
		/// Fertig job equal to an InArbeit parent appears as that parent's child row.
		/// </summary>
		private void LadeDaten()
		{
			WacLog.Trace.TraceInformation("Lade Daten --- START ---");
			Status status = Status.Undefined;
			Unterfallart typeStatus = Unterfallart.Undefined;

			// When a property is missing, its filter stays at Undefined.
			if (this._WorkItem.DocumentProperties.GetProperty<int>(PropertyItemNames.STATUSPROPERTY) != null)
			{
				status = (Status)_WorkItem.DocumentProperties.GetProperty<int>(PropertyItemNames.STATUSPROPERTY).Value;
			}

			if (this._WorkItem.DocumentProperties.GetProperty<int>(PropertyItemNames.TYPEPROPERTY) != null)
			{
				typeStatus = (Unterfallart)_WorkItem.DocumentProperties.GetProperty<int>(PropertyItemNames.TYPEPROPERTY).Value;
			}

			// For an ASP client, only UmsatzsteuerJahreserklaerung,
			// EinkommensteuererklaerungOhneUmsatzsteuer and UmsatzsteuerVorankuendigung are kept.
			// Any other value, Undefined included, becomes UmsatzsteuerJahreserklaerung, so such a
			// client always sees jobs of a single case type.
			if (_WorkItem.ASPMandant && typeStatus != Unterfallart.UmsatzsteuerJahreserklaerung && typeStatus != Unterfallart.EinkommensteuererklaerungOhneUmsatzsteuer && typeStatus != Unterfallart.UmsatzsteuerVorankuendigung)
			{
				typeStatus = Unterfallart.UmsatzsteuerJahreserklaerung;
			}

			WacLog.Trace.TraceInformation("Daten laden");
			// For the Kanzlei file type, clients with Mandantentyp 4 use the raw SQL query from
			// GetQueryPartner; every other case uses the LINQ filter from GetQuery.
			if (_WorkItem.Context.Aktentyp == AktentypBasis.Kanzlei)
			{
				if (((ElroviaBaseWorkItem)_WorkItem).Cache.Clients.Client.Mandantentyp == 4)
				{
					Aufträge = GetQueryPartner(status, typeStatus).ToList();
				}
				else
				{
					Aufträge = _ElsterContext.Aufträge.Where(GetQuery(status, typeStatus)).ToList();
				}
			}
			else
			{
				Aufträge = _ElsterContext.Aufträge.Where(GetQuery(status, typeStatus)).ToList();
			}

			// The comparer's notion of equality decides which history job belongs under which
			// parent, so it alone shapes the grouping.
			AuftragEqualityComparer comparer = new AuftragEqualityComparer();

			WacLog.Trace.TraceInformation($"Anzahl Datensätze:{Aufträge.Count()}");

			var hierarchicalList = new HierarchicalElsterObjectList();

			WacLog.Trace.TraceInformation("Parentdatensätze laden");

			// Parent Objekte hinzufügen (in progress)
			foreach (var a in Aufträge.Where(a => a.Status == Status.InArbeit || a.Fallart == Unterfallart.SignaturanbringungFremderSteuerfall)
						 .OrderByDescending(a => a.BearbeitetAm))
			{
				// Each parent gets a fresh child list, because the context can return the same
				// tracked instances on a reload and an old list would otherwise keep earlier
				// children.
				a.HistoryObjects = new HierarchicalElsterObjectList();
				hierarchicalList.Add(a);
			}

			WacLog.Trace.TraceInformation("Childdatensätze unter Parents hängen");

			// Child Objekte hinzufügen (Gesendet, Fertig, Nicht gesendet)
			foreach (var a in Aufträge.Where(a => a.Status != Status.InArbeit && a.Fallart != Unterfallart.SignaturanbringungFremderSteuerfall)
						 .OrderByDescending(a => a.GesendetAm))
			{
				a.HistoryObjects = new HierarchicalElsterObjectList();

				// This is a linear search over every top-level row so far. Unmatched jobs added at
				// top level become candidates as well, so a later, older job equal to one of them
				// is nested under it. When there are duplicates, only the first equal row receives
				// the child.
				var parent = hierarchicalList.FirstOrDefault(p => comparer.Equals(a, p));

				if (parent == null)
				{
					hierarchicalList.Add(a);
				}
				else
				{
					parent.HistoryObjects.Add(a);
				}
			}

			WacLog.Trace.TraceInformation("Datenquelle an Grind binden");
			// Replaces the grid source; the view sees the new source after it rebinds.
			_Datasource = new DataGridSourceHierarchical(2, hierarchicalList);

			WacLog.Trace.TraceInformation("Lade Daten --- ENDE ---");
		}

		/// <summary>
		/// Builds an expression that Entity Framework translates to SQL. File types other than
		/// Kanzlei, ASPMandant, Zentral and Mitarbeiter see all jobs. Zentral sees jobs whose
		/// KanzleiId differs from their PersonId, Kanzlei sees jobs of its own office, ASPMandant
		/// jobs of its own person, and Mitarbeiter jobs of its MitId. Year, status and case type
		/// each filter only when non-zero, so Jahr 0 matches every year. The context values are
		/// read when the query runs, not when the expression is built.
		/// </summary>
		private Expression<Func<Auftrag, bool>> GetQuery(Status status, Unterfallart fallart)
		{
			return a => (((_WorkItem.Context.Aktentyp != AktentypBasis.Kanzlei)	&& (_WorkItem.Context.Aktentyp != AktentypBasis.ASPMandant) && (_WorkItem.Context.Aktentyp != AktentypBasis.Zentral) && (_WorkItem.Context.Aktentyp != AktentypBasis.Mitarbeiter))
							||
							(_WorkItem.Context.Aktentyp == AktentypBasis.Zentral && a.KanzleiId != a.PersonId)
							||
							((_WorkItem.Context.Aktentyp == AktentypBasis.Kanzlei) && a.KanzleiId == _WorkItem.Context.PersonId)
							||
							((_WorkItem.Context.Aktentyp == AktentypBasis.ASPMandant) && a.PersonId == _WorkItem.Context.PersonId)
							||
							((_WorkItem.Context.Aktentyp == AktentypBasis.Mitarbeiter) && a.MitarbeiterId == _WorkItem.Context.MitId)
						)

						&& (_WorkItem.Context.Jahr == 0 || a.Jahr == _WorkItem.Context.Jahr)
						&& (a.Status == status || status == 0)
						&& (a.Fallart == fallart || fallart == 0);
		}

		/// <summary>
		/// Same year, status and case-type rules as GetQuery, limited to the jobs of the context's
		/// person.
		/// </summary>
		private Expression<Func<Auftrag, bool>> GetQueryMandant(Status status, Unterfallart fallart)
		{
			return a =>
				(a.PersonId == this._WorkItem.Context.PersonId)
				 && (a.Jahr == _WorkItem.Context.Jahr || _WorkItem.Context.Jahr == 0)
				 && (a.Status == status || status == 0) && (a.Fallart == fallart || fallart == 0);
		}

		/// <summary>
		/// Same year, status and case-type rules as GetQuery, limited to jobs whose KanzleiId is
		/// the context's person.
		/// </summary>
		private Expression<Func<Auftrag, bool>> GetQueryKanzlei(Status status, Unterfallart fallart)
		{
			return a =>
				(a.KanzleiId == this._WorkItem.Context.PersonId)
				&& (_WorkItem.Context.Jahr == 0 || a.Jahr == _WorkItem.Context.Jahr)
				&& (a.Status == status || status == 0) && (a.Fallart == fallart || fallart == 0);
		}

		/// <summary>
		/// Raw SQL over ElsterAuftrag joined to Person_v4. It returns jobs whose person row has
		/// flZustPartner equal to the context person, or jobs that belong to that person directly.
		/// Year 0 and the Undefined enum values switch off their filters. User values travel as
		/// SqlParameters, while the Undefined values are written into the text as integer literals.
		/// The set's SqlQuery returns tracked entities and runs only when LadeDaten calls ToList.
		/// </summary>
		private IEnumerable<Auftrag> GetQueryPartner(Status status, Unterfallart fallart)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendLine("SELECT ElsterAuftrag.*");
			sb.AppendLine("FROM ElsterAuftrag");
			sb.AppendLine("INNER JOIN Person_v4");
			sb.AppendLine("ON ElsterAuftrag.PersonId = Person_v4.Ps_Id");
			sb.AppendLine("WHERE (Person_v4.flZustPartner = @personId");
			sb.AppendLine("OR ElsterAuftrag.PersonId = @personId)");
			sb.AppendLine("AND (@jahr = 0 OR ElsterAuftrag.Jahr = @jahr)");
			// The interpolation writes the integer value of Status.Undefined into the SQL text, to
			// be compared with the @status parameter.
			sb.AppendLine($"AND (Elsterauftrag.Status = @status OR @status = {(int)Elrovia.Elster.Versendeliste.Data.DataContract.Status.Undefined})");
			sb.AppendLine($"AND (Elsterauftrag.Fallart = @fallart OR @fallart = {(int)Elrovia.Elster.Versendeliste.Data.DataContract.Unterfallart.Undefined})");

			return _ElsterContext.Aufträge.SqlQuery(sb.ToString(),
				new SqlParameter("@personId", _WorkItem.Context.PersonId),
				new SqlParameter("@jahr", _WorkItem.Context.Jahr),
				new SqlParameter("@status", status),
				new SqlParameter("@fallart", fallart));
		}

		/// <summary>
		/// Same year, status and case-type rules as GetQuery, keeping only jobs whose KanzleiId
		/// differs from their PersonId.
		/// </summary>
		private Expression<Func<Auftrag, bool>> GetQueryZentral(Status status, Unterfallart fallart)
		{
			return a =>
				(a.KanzleiId != a.PersonId)
				&& (_WorkItem.Context.Jahr == 0 || a.Jahr == _WorkItem.Context.Jahr)
				&& (a.Status == status || status == 0) && (a.Fallart == fallart || fallart == 0);
		}

		/// <summary>
		/// A selection change can change which commands apply; Preview and most display commands,
		/// for example, need exactly one selected row.
		/// </summary>
		private void SelectedRowsChanged(object sender, EventArgs e)
		{
			UpdateCommands();
		}

		/// <summary>
		/// Explicit interface member; the view reads the source built by the latest LadeDaten
		/// through it.
		/// </summary>
		DataGridSourceHierarchical IElsterModel.DataSource
		{
			get { return _Datasource; }
		}

		private Operator Operator
		{
			get { return _Operator; }
		}

		/// <summary>
		/// Gets IStatusInformationService from workitems services dictionary.
		/// </summary>
		private IStatusInformationService StatusInformation
		{
			get
			{
				// Looked up anew on each access; SetStatusInformation checks the result for null.
				return _WorkItem.Services.Get<IStatusInformationService>();
			}
		}

		/// <summary>
		/// Returns the job bound to the active row, or null when there is no active row or the row
		/// carries some other object.
		/// </summary>
		private Auftrag AktuellerAuftrag()
		{
			if (_View.ActiveRow == null)
			{
				return null;
			}

			return _View.ActiveRow.ListObject as Auftrag;
		}

		/// <summary>
		/// Öffnet das ERiC-Log mit der zugeordneten Anwendung.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.EricLog")]
		public void OnEricLogClicked(object sender, EventArgs e)
		{
			ShowEricLogInEditor();
		}

		/// <summary>
		/// Zeigt die ERiC-Serverantwort in einem XML-Viewer an.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.ServerAnswer")]
		public void OnEricServerAnswerClicked(object sender, EventArgs e)
		{
			// Needs an active job the user may access; otherwise the handler returns without a
			// message.
			Auftrag auftrag = AktuellerAuftrag();

			if (auftrag == null)
			{
				return;
			}

			if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
			{
				return;
			}

			if ((string.IsNullOrEmpty(auftrag.AuftragDetail.ServerXml) == false))
			{
				var xmlViewer = new Versendeliste.XmlView.XmlViewer { XmlData = auftrag.AuftragDetail.ServerXml };
				xmlViewer.Show((Control)_View);
				return;
			}

			// Falls back to the error text, reading the active row again, and shows a hint when
			// neither the server XML nor an error text is stored.
			if (string.IsNullOrEmpty(AktuellerAuftrag().EricFehlertext) == false)
			{
				MessageBox.Show(AktuellerAuftrag().EricFehlertext, "Verarbeitungsfehler");
			}
			else
			{
				MessageBox.Show("Es sind keine Informationen zur Serverantwort vorhanden.");
			}
		}

		/// <summary>
		/// Zeigt die ERiC-Rückantwort in einem XML-Viewer an.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.EricRueckantwort")]
		public void OnEricRückantwortClicked(object sender, EventArgs e)
		{
			Auftrag auftrag = AktuellerAuftrag();

			if (auftrag == null)
			{
				return;
			}

			if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
			{
				return;
			}

			if ((string.IsNullOrEmpty(auftrag.AuftragDetail.RueckgabeXml) == false))
			{
				var xmlViewer = new Versendeliste.XmlView.XmlViewer { XmlData = auftrag.AuftragDetail.RueckgabeXml };
				xmlViewer.Show((Control)_View);
				return;
			}

			// Same fallback as for the server answer: the error text first, then a hint that
			// nothing is stored.
			if (string.IsNullOrEmpty(AktuellerAuftrag().EricFehlertext) == false)
			{
				MessageBox.Show(AktuellerAuftrag().EricFehlertext, "Verarbeitungsfehler");
			}
			else
			{
				MessageBox.Show("Es sind keine Informationen zum Rückantwort vorhanden.");
			}
		}

		/// <summary>
		/// Öffnet das Informationsblatt der Finanzverwaltung mit der zugeordneten Anwendung.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Nicht genutzt.</param>
		[CommandHandler("Elster.List.Elsterinformationsschreiben")]
		public void OnElsterDsgvoClicked(object sender, EventArgs e)
		{
			// The PDF lies below the configured data path, and Process.Start opens it with the
			// program associated with that file type.
			ElroviaSettings settings = new ElroviaSettings();

			string path = Path.Combine(settings.DataPath(), "NG", "Hilfe", "Elster", "Informationen_zu_Artikel_12_bis_14_Datenschutz-Grundverordnung.pdf");
			Process.Start(path);
		}

		/// <summary>
		/// Löscht den in der Auswahl befindlichen Auftrag.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Delete")]
		public void OnDeleteClicked(object sender, EventArgs e)
		{
			// InArbeit and NichtGesendet jobs go straight to DarfGelöschtWerden. Every other
			// status must first get past PasswordCheck, where a true result ends the handler, then
			// IstLöschenErlaubt, then DarfGelöschtWerden. The grid is reloaded only after
			// DarfGelöschtWerden returns true.
			Auftrag auftrag = AktuellerAuftrag();
			if (auftrag == null)
			{
				return;
			}

			if (auftrag.Status == Status.InArbeit || auftrag.Status == Status.NichtGesendet)
			{
				if (_WorkItem.DarfGelöschtWerden(auftrag))
				{
					Refresh();
				}

				return;
			}

			if (Operator.PasswordCheck(auftrag.PersonId, auftrag.DocumentId, _WorkItem.Context))
			{
				return;
			}

			if (!_WorkItem.IstLöschenErlaubt(auftrag.PersonId))
			{
				return;
			}

			if (!_WorkItem.DarfGelöschtWerden(auftrag))
			{
				return;
			}

			Refresh();
		}

		/// <summary>
		/// Ruft die Veranlagungsdaten über die ELSTER- Schnittstelle ab.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.FetchAssessments")]
		public void OnFetchAssessmentsClicked(object sender, EventArgs e)
		{
			// Enabled by UpdateCommands only for Kanzlei and Zentral files, independent of the
			// active job.
			_WorkItem.FetchAssessments();
		}

		/// <summary>
		/// Zeigt den Infotext zur Steuerkontenabfrage (Werbetafel).
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.Steuerkontenabfrage")]
		public void OnSteuerkontenabfrageClicked(object sender, EventArgs e)
		{
			// The first sentence is passed to the constructor, and AppendLine adds the second
			// sentence directly after it, followed by a line break.
			StringBuilder builder = new StringBuilder("Bitte nutzen Sie für die Steuerkontenabfrage das Dokument StKtoBRM. ");
			builder.AppendLine("Das Dokument StKtoBRM kann in der Kanzlei, der Zentral und in der Mandantenakte angelegt werden.");

			MessageBox.Show(builder.ToString());
		}

		/// <summary>
		/// Zeigt die zu den steuernummern vorhandenen Bescheide an.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.BescheideAnzeigen")]
		public void OnBescheidAnzeigen(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Sendet den ausgewählten Auftrag an die Schnittstelle.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Send")]
		public async void OnSendClicked(object sender, EventArgs e)
		{
			// Falls nur ein Datensatz markiert ist, erzeuge ein Array mit einem Element
			DataGridRow[] selectedRows = new DataGridRow[_View.SelectedRows.Count == 0 ? 1 : _View.SelectedRows.Count];

			// Without a selection the active row is used. For example, 0 selected rows give a
			// one-element array holding ActiveRow, and 3 selected rows copy all 3.
			if (_View.SelectedRows.Count > 0)
			{
				_View.SelectedRows.CopyTo(selectedRows, 0);
			}
			else
			{
				selectedRows[0] = _View.ActiveRow;
			}

			// These flags and strings are passed by ref into CheckDirugProperties for each
			// WertpapierhandelsUnternehmen job, so values set while checking one job are seen when
			// the next one is checked.
			bool autoFreigabeAlle = false;
			bool showForm = false;
			string buchhaltungOhneFormular = "";
			string archivSenden = "";
			string buchhaltungArchivSenden = "";
			List<Auftrag> Auftraege = new List<Auftrag>();

			foreach (var row in selectedRows)
			{
				Auftrag auftrag = row.ListObject as Auftrag;

				if (auftrag == null)
				{
					continue;
				}

				// Only InArbeit or NichtGesendet jobs that are not blocked for sending and that
				// the user may access are sent; all others are skipped without a message.
				if (auftrag.Status != Status.InArbeit
					&& auftrag.Status != Status.NichtGesendet)
				{
					continue;
				}

				if (auftrag.VersandGesperrt)
				{
					continue;
				}

				if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
				{
					continue;
				}

				bool senden = true;
				// The comparison is done on int because WertpapierhandelsUnternehmen is a member
				// of AdditionalFallart, not of Unterfallart.
				if ((int)auftrag.Fallart == (int)AdditionalFallart.WertpapierhandelsUnternehmen)
				{
					OffenlegungPreview offenlegungPreview = new OffenlegungPreview();

					senden = offenlegungPreview.CheckWPHandel(auftrag);

					if (senden)
					{
						senden = offenlegungPreview.CheckDirugProperties(auftrag, ref autoFreigabeAlle, ref buchhaltungOhneFormular, ref archivSenden, ref buchhaltungArchivSenden, ref showForm);

						// When showForm is set, the loop stops at this job, and the send dialog
						// below is not opened for any of the collected jobs.
						if (showForm)
						{
							break;
						}
					}
				}

				// The archive status is marked in progress before the send dialog opens, only for
				// jobs that pass the extra checks.
				if (senden && _WorkItem.IstAutomatischeArchivierungNachDocuWareAktiv)
				{
					auftrag.ArchivStatus = Auftrag.ArchivStatusEnum.InProgress;
				}

				if (senden)
				{
					Auftraege.Add(auftrag);
				}
			}

			// selectedRows always has at least one element, so the dialog opens whenever showForm
			// is false, even when the job list is empty.
			if (selectedRows.Length > 0 && !showForm)
			{
				_WorkItem.ZeigeSendedialogAn(Auftraege);
			}
		}

		/// <summary>
		/// Sendet den ausgewählten oder aktiven Auftrag an den Eingangskorb Archiv.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("AnArchivSenden")]
		public async void OnArchivClicked(object sender, EventArgs e)
		{
			// Works on the checked-in or finished, accessible jobs from GetAuftraegeFuerArchiv; an
			// empty result does nothing.
			var sendeAuftraege = GetAuftraegeFuerArchiv();

			if (sendeAuftraege.Any())
			{
				// The flags false and false send the jobs without an index file; the index and
				// letter-tray handlers below set the first or the second flag instead.
				_WorkItem.SendeAnArchiv(sendeAuftraege, false, false);
			}
		}

		/// <summary>
		/// Two command names share this handler. It acts only on the active row, and
		/// UpdateCommandsOneClick enables it only for a single selected job with a stored PDF.
		/// </summary>
		[CommandHandler("OneClick")]
		[CommandHandler("AnOneClickDokumenteSenden")]
		public void OnAnOneClickDokumente(object sender, EventArgs e)
		{
			Auftrag auftrag = AktuellerAuftrag();

			if (auftrag != null)
			{
				_WorkItem.SendeAnOneClickDokumente(auftrag);
			}
		}

		[CommandHandler("AlsOneClickCommunikationVersenden")]
		public void OnAlsOneClickKommunikation(object sender, EventArgs e)
		{
			// Acts on the active row only and leaves the access check to the work item call.
			Auftrag auftrag = AktuellerAuftrag();
			if (auftrag != null)
			{
				_WorkItem.SendeAlsOneClickKommunikation(auftrag);
			}
		}

		/// <summary>
		/// Sendet den ausgewählten oder aktiven Auftrag an den Eingangskorb Archiv (mit Indexdatei).
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("AnArchivSendenMitIndex")]
		public async void OnArchivMitIndexClicked(object sender, EventArgs e)
		{
			var sendeAuftraege = GetAuftraegeFuerArchiv();

			if (sendeAuftraege.Any())
			{
				_WorkItem.SendeAnArchiv(sendeAuftraege, true, false);
			}
		}

		/// <summary>
		/// Sendet den ausgewählten oder aktiven Auftrag an den Briefkorb des Archivs.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("AnArchivSendenBriefkorb")]
		public async void OnArchivBriefkorbClicked(object sender, EventArgs e)
		{
			var sendeAuftraege = GetAuftraegeFuerArchiv();

			if (sendeAuftraege.Any())
			{
				_WorkItem.SendeAnArchiv(sendeAuftraege, false, true);
			}
		}

		/// <summary>
		/// Zeigt die Anlagen des Auftrags an.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("AnlagenAnzeigen")]
		[CommandHandler("Elster.List.ProtocolsSonstige")]
		public void OnAnlagenAnzeigenClicked(object sender, EventArgs e)
		{
			// Requires exactly one selected row but then reads the active row. A null helper from
			// GetAnlagenHelper means nothing is shown.
			if (_View.SelectedRows.Count == 1)
			{
				Auftrag auftrag = _View.ActiveRow.ListObject as Auftrag;

				if (auftrag != null)
				{
					var anlagenHelper = AnlagenHelper.GetAnlagenHelper(auftrag, _ElsterContext, _WorkItem);

					if (anlagenHelper != null)
					{
						anlagenHelper.ZeigeAnlage();
					}
				}
			}
			else
			{
				MessageBox.Show("Bitte wählen Sie nur einen Elster Auftrag um Anhänge anzuzeigen.");
			}
		}

		/// <summary>
		/// Collects the selected jobs, or the active job when nothing is selected, that are
		/// DokumenteEingecheckt or Fertig and accessible. The result may be empty, and the archive
		/// handlers check for that.
		/// </summary>
		private List<Auftrag> GetAuftraegeFuerArchiv()
		{
			var sendeAuftraege = new List<Auftrag>();

			DataGridRow[] selectedRows = new DataGridRow[_View.SelectedRows.Count == 0 ? 1 : _View.SelectedRows.Count];
			if (_View.SelectedRows.Count > 0)
			{
				_View.SelectedRows.CopyTo(selectedRows, 0);
			}
			else
			{
				selectedRows[0] = _View.ActiveRow;
			}

			foreach (var row in selectedRows)
			{
				Auftrag auftrag = row.ListObject as Auftrag;

				if (auftrag == null)
				{
					continue;
				}

				if (auftrag.Status != Status.DokumenteEingecheckt
					&& auftrag.Status != Status.Fertig)
				{
					continue;
				}

				if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
				{
					continue;
				}

				sendeAuftraege.Add(auftrag);
			}

			return sendeAuftraege;
		}

		/// <summary>
		/// Öffnet die Ansichtskonfiguration eines PDV- Fenster.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Ansichtskonfiguration")]
		[CommandHandler("Standardansicht")]
		public void OnShowConfigClicked(object sender, EventArgs e)
		{
			// One handler serves two commands, so the command name picks either the grid's
			// built-in configuration command or its reset command; any other sender is ignored.
			var cmd = sender as Command;
			if (cmd == null)
			{
				return;
			}

			switch (cmd.Name)
			{
				case "Ansichtskonfiguration":

					_View.DefaultCommands.Find("Configuration").Execute();

					break;
				case "Standardansicht":

					_View.DefaultCommands.Find("ResetConfiguration").Execute();

					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Zeigt die Druckvorschau zum Auftrag an.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.Preview")]
		public void OnShowPreviewClicked(object sender, EventArgs e)
		{
			// Also used by the double-click handler for statuses without a stored PDF.
			Auftrag auftrag = AktuellerAuftrag();

			if (auftrag == null)
			{
				return;
			}

			if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
			{
				return;
			}

			_WorkItem.ZeigeDruckvorschau(auftrag);
		}

		/// <summary>
		/// Zeigt die Sendeprotokolle der ausgewählten Aufträge an.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.Protocol")]
		public void OnShowProtocolClicked(object sender, EventArgs e)
		{
			// Gathers the PDFs of all selected, accessible jobs that are DokumenteEingecheckt,
			// Fertig or Ausgabe and opens them together. Each job without a PDF gets its own
			// message box and a trace entry, keyed by its Transferticket.
			if (_View.SelectedRows == null)
			{
				return;
			}

			var data = new List<byte[]>();

			foreach (var row in _View.SelectedRows)
			{
				// The hard cast expects every selected row to carry a job.
				var auftrag = (Auftrag)row.ListObject;

				if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
				{
					continue;
				}

				if (auftrag.Status != Status.DokumenteEingecheckt
					&& auftrag.Status != Status.Fertig
					&& auftrag.Status != Status.Ausgabe)
				{
					continue;
				}

				if (!string.IsNullOrEmpty(auftrag.AuftragDetail.PdfDaten))
				{
					data.Add(System.Text.Encoding.Default.GetBytes(auftrag.AuftragDetail.PdfDaten));
				}
				else
				{
					StringBuilder sbMessage = new StringBuilder();
					// GetValueOrDefault shows DateTime.MinValue when the job has no send date.
					sbMessage.AppendLine($"Der Auftrag wurde am {auftrag.GesendetAm.GetValueOrDefault()} erfolgreich an die Finanzverwaltung übermittelt.");
					sbMessage.AppendLine("Das Sendeprotokoll ist noch nicht im Akte-System vorhanden.");

					MessageBox.Show(sbMessage.ToString(), "Sendeprotokoll anzeigen");

					WacLog.Trace.TraceInformation("Keine Pdf- Daten für Elsterauftrag mit Transferticket " + auftrag.Transferticket + " vorhanden.");
				}
			}

			// Nothing is opened when none of the selected jobs had a PDF.
			if (data.Count == 0)
			{
				return;
			}

			_WorkItem.ZeigeKomprimierteErklärung(data);
		}

		/// <summary>
		/// Öffnet das Dokument für die Benutzereinstellungen des ausgewählten Auftrages.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.Einstellungen")]
		public void OnShowSettingsClicked(object sender, EventArgs e)
		{
			Auftrag auftrag = AktuellerAuftrag();

			if (auftrag == null)
			{
				return;
			}

			if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
			{
				return;
			}

			// Only the active job is passed on, even when several rows are selected.
			_WorkItem.ShowSettings(auftrag);
		}

		/// <summary>
		/// Zeigt die ERiC-Eingabe Xml an.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.XmlAnzeigen")]
		public void OnXmlAnzeigenClicked(object sender, EventArgs e)
		{
			Auftrag auftrag = AktuellerAuftrag();

			if (auftrag == null)
			{
				return;
			}

			if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
			{
				return;
			}

			// Shown modally and disposed when the method returns, unlike the non-modal viewers
			// opened by the other XML commands.
			using var viewer = new Elrovia.Elster.Versendeliste.XmlView.XmlViewer { XmlData = auftrag.AuftragDetail.ElsterXml };
			viewer.ShowDialog();
		}

		/// <summary>
		/// Erzeugt ein Supportpaket aus der ausgewählten ERiC-Übertragung.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.SupportfallErzeugen")]
		public void OnSupportfallErzeugenClicked(object sender, EventArgs e)
		{
			if (AktuellerAuftrag() == null)
			{
				return;
			}

			// The active row is read again for each use, so all three calls work on the job found
			// by the null check above.
			if (!_WorkItem.IstZugriffErlaubt(AktuellerAuftrag().PersonId, AktuellerAuftrag().DocumentId))
			{
				return;
			}

			_WorkItem.SupportfallErzeugen(AktuellerAuftrag());
		}

		/// <summary>
		/// Zeigt die zu den Aufträgen zugehörigen Meldungsids an.
		/// </summary>
		/// <param name="sender">Aufrufendes Objekt.</param>
		/// <param name="e">Parameter (not used).</param>
		[CommandHandler("Elster.List.MeldungsIdsAnzeigen")]
		public void OnMeldungsIdsAnzeigenClicked(object sender, EventArgs e)
		{
			// Passes on the accessible jobs that are EndgültigDurchgeführt, Empfangen or
			// DokumenteEingecheckt; even an empty list is handed to MeldungsIdsAnzeigen.
			List<Auftrag> aufträge = new List<Auftrag>();
			foreach (var row in _View.SelectedRows)
			{
				Auftrag auftrag = row.ListObject as Auftrag;

				if (auftrag != null)
				{
					if (!_WorkItem.IstZugriffErlaubt(auftrag.PersonId, auftrag.DocumentId))
					{
						continue;
					}

					if (auftrag.Status == Status.EndgültigDurchgeführt || auftrag.Status == Status.Empfangen || auftrag.Status == Status.DokumenteEingecheckt)
					{
						aufträge.Add(auftrag);
					}
				}
			}

			_WorkItem.MeldungsIdsAnzeigen(aufträge);
		}

		/// <summary>
		/// Die Datenquelle wird neu geladen.
		/// </summary>
		public void Refresh()
		{
			// Reloads every tracked entity from the database with store values winning over local
			// changes, then regroups the jobs and tells the view to rebind.
			ObjectContext objectContext = ((IObjectContextAdapter)_ElsterContext).ObjectContext;
			// Unchanged entries are included too, because a later query hands back tracked
			// instances with their cached values; refreshing them first makes LadeDaten see
			// current data.
			var modifiedEntries = objectContext.ObjectStateManager.GetObjectStateEntries(EntityState.Deleted | EntityState.Added | EntityState.Modified | EntityState.Unchanged)
				.Where(entry => entry.EntityKey != null)
				.Select(entry => entry.Entity)
				.ToList();
			objectContext.Refresh(RefreshMode.StoreWins, modifiedEntries);

			LadeDaten();
			_View.Rebind();
		}

		/// <summary>
		/// Aktualisiert die Menüzustände passend zum Kontext.
		/// </summary>
		public void UpdateCommands()
		{
			// Recomputes each command's enabled state from the active job, the selection count,
			// the connection state and the work item's options. When there is no active row, it
			// returns early and leaves every command state as it was.
			bool isOnline = _ConnectionManager.State == ConnectionManager.OnlineStates.Online;
			Auftrag auftrag = AktuellerAuftrag();

			if (auftrag == null)
			{
				WacLog.Trace.TraceInformation("Aktueller Auftrag ist null");
				return;
			}

			WacLog.Trace.TraceInformation($"isOnline:{isOnline};VersandGesperrt:{auftrag.VersandGesperrt}" +
										  $";Mindestversion erfüllt:{_WorkItem.IstEricMindestversionErfüllt}" +
										  $";ItemStatus:{auftrag.Status};SelectedRows:{_View.SelectedRows.Count}");

			// Send needs an online connection, no send block, a sufficient ERiC version and an
			// InArbeit or NichtGesendet job.
			_WorkItem.Commands["Send"].Status = WrapCommandStatus(
				auftrag != null
				&& isOnline
				&& !auftrag.VersandGesperrt
				&& _WorkItem.IstEricMindestversionErfüllt
				&& (auftrag.Status == Status.InArbeit
					|| auftrag.Status == Status.NichtGesendet));
			// Preview needs one selected row and is disabled for Fertig and DokumenteEingecheckt
			// jobs, which the double-click opens as a PDF instead.
			_WorkItem.Commands["Elster.List.Preview"].Status = WrapCommandStatus(auftrag != null
				&& _View.SelectedRows.Count == 1
				&& auftrag.Status != Status.Fertig
				&& auftrag.Status != Status.DokumenteEingecheckt);
			// Protocol is enabled for Fertig or DokumenteEingecheckt jobs, except
			// WertpapierhandelsUnternehmen jobs; the handler itself also accepts Ausgabe.
			_WorkItem.Commands["Elster.List.Protocol"].Status = WrapCommandStatus(auftrag != null
																		&& (auftrag.Status == Status.Fertig
																		|| auftrag.Status == Status.DokumenteEingecheckt) &&
																		(int)auftrag.Fallart != (int)AdditionalFallart.WertpapierhandelsUnternehmen);
			_WorkItem.Commands["Elster.List.Einstellungen"].Status = WrapCommandStatus(
				auftrag != null && _View.SelectedRows.Count == 1);
			_WorkItem.Commands["Elster.List.ServerAnswer"].Status = WrapCommandStatus(auftrag != null
																			&& _View.SelectedRows.Count == 1
																			&& (auftrag.Status == Status.Fertig
																				|| auftrag.Status == Status.NichtGesendet));
			_WorkItem.Commands["Elster.List.EricRueckantwort"].Status = WrapCommandStatus(auftrag != null
																			&& _View.SelectedRows.Count == 1
																			&& (auftrag.Status == Status.NichtGesendet
																				|| auftrag.Status == Status.Fertig));
			_WorkItem.Commands["Elster.List.XmlAnzeigen"].Status = WrapCommandStatus(
				auftrag != null && _View.SelectedRows.Count == 1);
			_WorkItem.Commands["Elster.List.SupportfallErzeugen"].Status =
				WrapCommandStatus(auftrag != null && _View.SelectedRows.Count == 1);
			// Enabled for a single selected job of type Vollmacht, Buchhaltung or
			// WertpapierhandelsUnternehmen; the AnlagenAnzeigen command shares this handler but
			// gets its own state from UpdateCommandArchiv.
			_WorkItem.Commands["Elster.List.ProtocolsSonstige"].Status = WrapCommandStatus(auftrag != null
				&& _View.SelectedRows.Count == 1
				&& (auftrag.Fallart == Unterfallart.Vollmacht || (int)auftrag.Fallart == (int)Elrovia.Kernel.AdditionalFallart.Buchhaltung
					|| (int)auftrag.Fallart == (int)Elrovia.Kernel.AdditionalFallart.WertpapierhandelsUnternehmen));
			_WorkItem.Commands["Elster.List.MeldungsIdsAnzeigen"].Status = WrapCommandStatus(auftrag != null);

			// Stays zero for jobs that were never sent, so the age test below fails for them.
			TimeSpan diff = TimeSpan.Zero;

			if (auftrag.GesendetAm.HasValue)
			{
				diff = DateTime.Now - auftrag.GesendetAm.Value;
			}

			// With one selected row, InArbeit and NichtGesendet jobs can always be deleted, and
			// DokumenteEingecheckt, Fertig and Ausgabe jobs only with the file option. Because of
			// how the || groups, EndgültigDurchgeführt or Empfangen jobs sent more than 365 days
			// ago also qualify with the file option, whatever the selection count. For example, a
			// job sent 400 days ago has diff.Days 400 and qualifies.
			_WorkItem.Commands["Delete"].Status =
				WrapCommandStatus(
					_View.SelectedRows.Count == 1
					&& (
						auftrag.Status == Status.InArbeit
							|| auftrag.Status == Status.NichtGesendet
							|| ((auftrag.Status == Status.DokumenteEingecheckt
								|| auftrag.Status == Status.Fertig
								|| auftrag.Status == Status.Ausgabe)

							&& _WorkItem.IstAktenoptionLöschenErlaubt)

						) ||
								((auftrag.Status == Status.EndgültigDurchgeführt || auftrag.Status == Status.Empfangen)
								&& diff.Days > 365
																&& _WorkItem.IstAktenoptionLöschenErlaubt
								));

			// Fetching assessments depends only on the file type, not on the active job.
			bool isStammKanzlei = _WorkItem.Context.Aktentyp == AktentypBasis.Kanzlei || _WorkItem.Context.Aktentyp == AktentypBasis.Zentral;

			_WorkItem.Commands["Elster.List.FetchAssessments"].Status =
				WrapCommandStatus(isStammKanzlei);

			// Spezielle Commands für Archiv
			UpdateCommandArchiv(auftrag);

			// Commands für One Click- Verfügung
			UpdateCommandsOneClick(auftrag);
		}

		/// <summary>
		/// The three archive commands need a DokumenteEingecheckt or Fertig job and an archive
		/// link. AnlagenAnzeigen needs either a Vollmacht job or exactly one selected job with at
		/// least one attachment.
		/// </summary>
		private void UpdateCommandArchiv(Auftrag auftrag)
		{
			if (auftrag == null)
			{
				return;
			}

			bool isEnabled = false;

			// AnArchivSenden-Commands
			if (auftrag.Status == Status.DokumenteEingecheckt || auftrag.Status == Status.Fertig)
			{
				// The property is only read for these two statuses, so the COM lookup happens the
				// first time it is needed.
				if (HatArchivAnbindung)
				{
					isEnabled = true;
				}
			}

			_WorkItem.Commands["AnArchivSenden"].Status = WrapCommandStatus(isEnabled);
			_WorkItem.Commands["AnArchivSendenMitIndex"].Status = WrapCommandStatus(isEnabled);
			_WorkItem.Commands["AnArchivSendenBriefkorb"].Status = WrapCommandStatus(isEnabled);

			isEnabled = false;

			// && binds tighter than ||, so Vollmacht jobs enable this command regardless of the
			// selection count or AnzahlAnlagen. A null AnzahlAnlagen counts as no attachments.
			if (_View.SelectedRows.Count == 1 && auftrag.AnzahlAnlagen != null && auftrag.AnzahlAnlagen > 0 || auftrag.Fallart == Unterfallart.Vollmacht)
			{
				isEnabled = true;
			}

			_WorkItem.Commands["AnlagenAnzeigen"].Status = WrapCommandStatus(isEnabled);
		}

		private void UpdateCommandsOneClick(Auftrag auftrag)
		{
			if (auftrag == null)
			{
				return;
			}

			// Enabled for one selected job with a stored PDF. Each command is set only if the work
			// item has registered it, because Contains guards every assignment.
			bool isEnabled = _View.SelectedRows.Count == 1 && !string.IsNullOrEmpty(auftrag.AuftragDetail.PdfDaten);
			var cmdStatus = WrapCommandStatus(isEnabled);

			if (_WorkItem.Commands.Contains("OneClick"))
			{
				_WorkItem.Commands["OneClick"].Status = cmdStatus;
			}

			if (_WorkItem.Commands.Contains("AnOneClickDokumenteSenden"))
			{
				_WorkItem.Commands["AnOneClickDokumenteSenden"].Status = cmdStatus;
			}

			if (_WorkItem.Commands.Contains("AlsOneClickCommunikationVersenden"))
			{
				_WorkItem.Commands["AlsOneClickCommunikationVersenden"].Status = cmdStatus;
			}
		}

		private static CommandStatus WrapCommandStatus(bool isEnabled)
		{
			return isEnabled ? CommandStatus.Enabled : CommandStatus.Disabled;
		}

		/// <summary>
		/// Opens eric.log from the configured ELSTER log path with its associated program; when the
		/// file is missing, a message shows the full path instead.
		/// </summary>
		private void ShowEricLogInEditor()
		{
			var elroviaSettings = new ElroviaSettings();

			string filePath = Path.Combine(elroviaSettings.ElsterLogPath, "eric.log");

			if (!File.Exists(filePath))
			{
				MessageBox.Show($"Das ERiC- Log kann nicht angezeigt werden. Log {filePath} nicht vorhanden.");
				return;
			}

			var process = new Process { StartInfo = { FileName = filePath } };

			process.Start();
		}

		/// <summary>
		/// Prüft, ob ein Anbindung an die zentrale Dokumentenverwaltung vorhanden ist.
		/// </summary>
		private bool HatArchivAnbindung
		{
			// Asks the COM global-values object once, reading global value 96 with an empty second
			// argument, and casts the result straight to bool. The answer is cached in
			// _HatArchivAnbindung, and the COM wrapper is disposed right after the call.
			get
			{
				if (_HatArchivAnbindung == null)
				{
					using (var value = new DRAVABEX.Runtime.InteropServices.COMWrapper("WACyGlobalValues.CGlobalValues"))
					{
						var globalValue = 96;
						if ((bool)value.PropertyGet("DRAVABEX_pvGlobalValue", new object[] { globalValue, "" }))
						{
							_HatArchivAnbindung = true;
						}
						else
						{
							_HatArchivAnbindung = false;
						}
					}
				}

				return _HatArchivAnbindung.Value;
			}
		}

		public void Dispose()
		{
			// Unsubscribe from UI events
			if (_View != null)
			{
				// Removes every view handler the constructor attached, so the view no longer calls
				// into this model.
				_View.InitializeLayout -= InitializeLayout;
				_View.ActiveRowChanged -= this.ActiveRowChanged;
				_View.SelectedRowsChanged -= this.SelectedRowsChanged;
				_View.RowDoubleClick -= View_RowDoubleClick;
			}

			// Unsubscribe from ConnectionManager events
			if (_ConnectionManager != null)
			{
				// Detaches the connection handler, which would otherwise keep this model reachable
				// from the connection manager.
				_ConnectionManager.PropertyChanged -= ConnectionManagerPropertyChanged;
			}

			// Clear data source collection
			if (_Datasource != null)
			{
				((HierarchicalElsterObjectList)_Datasource.GetData()).Clear();
			}

			// Release the ConnectionManager reference
			_ConnectionManager = null;

			// Dispose of the ElsterContext
			if (_ElsterContext != null)
			{
				// The model disposes the context it was given, so the context must not be used
				// elsewhere after this call.
				_ElsterContext.Dispose();
				_ElsterContext = null;
			}

			// Clear references to WorkItem and its dependencies
			_WorkItem = null;

			// Clear data source
			_Datasource = null;

			// Clear references to the view
			_View = null;
		}
	}
}
