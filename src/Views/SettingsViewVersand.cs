/*
 * Read-only dialog that shows how one order was sent: the date, the sending employee, the
 * signature type, whether a notice was requested, the sender address read from the order's Elster
 * XML, and the message Guid. All fields are filled when the form is first shown, from the order
 * and document cache passed to the constructor.
 */
using Basis.Windows.Forms;
using Microsoft.Practices.CompositeUI.Utility;
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Elrovia.Data.Cache.DataObjects;
using Elrovia.Elster.Versendeliste.Core.Models;
using Elrovia.Elster.Versendeliste.Data.Annotations;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Elster.Versendeliste.Data.Fallarten;
using Elrovia.Framework.Resources;
using Elrovia.Kernel.Services;
namespace Elrovia.Elster.Versendeliste.Views
{
	internal partial class SettingsViewVersand : DefaultKeyForm
	{
		private readonly Auftrag _Auftrag;
		private readonly DocumentCache _Cache;
		public event EventHandler<DataEventArgs<DialogResult>>? DefaultButtonClicked;

		public SettingsViewVersand([NotNull] Auftrag auftrag, [NotNull] DocumentCache cache)
		{
			if (auftrag == null) throw new ArgumentNullException(nameof(auftrag));
			if (cache == null) throw new ArgumentNullException(nameof(cache));

			_Auftrag = auftrag;
			_Cache = cache;
			InitializeComponent();

            toolStripButtonCancel.Text = ResourceAccess.GetText("Cancel");
            toolStripButtonCancel.Image = ResourceAccess.GetIcon("Cancel").ToBitmap();
        }

		private void AktualisiereAdressFeld(Auftrag auftrag)
		{
			// The meta information is chosen by the order's case type and year. AuftragDetail must
			// be set, because it is dereferenced without a check.
			var meta = FallArtBase.CreateMetaInformation(_Auftrag.Fallart, auftrag.AuftragDetail!.ElsterXml, auftrag.Jahr);

			var name = meta.GetAbsName(auftrag.AuftragDetail!.ElsterXml);
			var strasse = meta.GetAbsStr(auftrag.AuftragDetail!.ElsterXml);
			var plz = meta.GetAbsPlz(auftrag.AuftragDetail!.ElsterXml);
			var ort = meta.GetAbsOrt(auftrag.AuftragDetail!.ElsterXml);

			// Produces three lines: the name, the street, then the postal code and town separated
			// by a space.
			var builder = new StringBuilder();
			builder.AppendLine(name);
			builder.AppendLine(strasse);
			builder.AppendLine($"{plz} {ort}");
			this.rtbAddress.Text = builder.ToString();
		}

		/// <summary>
		/// Cancelling through the base form's cancel key raises DefaultButtonClicked with Cancel,
		/// whereas the toolbar button below only closes the form.
		/// </summary>
		protected override void OnCancelButtonClicked()
		{
			OnDefaultButtonClicked(DialogResult.Cancel);
		}

		protected virtual void OnDefaultButtonClicked(DialogResult result)
		{
			DefaultButtonClicked?.Invoke(this, new DataEventArgs<DialogResult>(result));
		}

		private void toolStripButtonCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void SettingsViewVersand_Load(object sender, EventArgs e)
		{
			// If no employee matches, labelMitarbeiter keeps its designer text.
			var employee = _Cache.Employees.FirstOrDefault(emp => emp.ID == _Auftrag.MitarbeiterId);

			toolStripLabelTestfall.Visible = _Auftrag.Testfall;

			labelDatumGesendet.Text = _Auftrag.GesendetAm.ToString();

			if (employee != null)
				labelMitarbeiter.Text = employee.PersonalData.FullName;

			labelZertifizierung.Text = _Auftrag.Signaturtyp.ToString();
			labelBescheidJaNein.Text = _Auftrag.BescheidAngefordert.ToYesNoString();

			AktualisiereAdressFeld(_Auftrag);

			// Only orders past Angelegt and Versendefehler show the message Guid; for those two
			// statuses, both the label and the box are hidden.
			if (_Auftrag.Status != Status.Angelegt && _Auftrag.Status != Status.Versendefehler)
			{
				txtMeldungsId.Text = _Auftrag.Guid.ToString();
			}
			else
			{
				labelMeldungsId.Visible = false;
				this.txtMeldungsId.Visible = false;
			}
		}
	}
}
