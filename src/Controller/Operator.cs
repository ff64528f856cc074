using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Basis.Tools.EnumExtension;
using Dorrinex.Business.Global.EricMtApiWrapper;
using Elrovia.Data.Cache.DataObjects;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Elster.Versendeliste.Data.Fallarten;
using Microsoft.Practices.CompositeUI.Collections;

namespace Elrovia.Elster.Versendeliste.Controller
{
    /// <summary>
    /// Sending, send settings and print preview of jobs through ERiC. The context is the caller's;
    /// only the settings dialog saves it itself.
    /// </summary>
    public class Operator : IDisposable
    {
        private readonly ElsterContext _ElsterContext;
        private readonly int _EmployeeId;

        public Operator(ElsterContext ctx, int employeeId, Basis.DataLayer.DataContext dataContext, DocumentCache cache, ServiceCollection services)
        {
            _ElsterContext = ctx;
            _EmployeeId = employeeId;
        }

        /// <summary>
        /// Writes the sender of the filing's sender block into the plain-text DatenLieferant of its
        /// transfer header ("name, street, postcode town"), so both name the same sender. A sent
        /// filing stays as it was sent.
        /// </summary>
        public void AktualisiereAbsenderadresse(Auftrag auftrag, FallArtBase fallArt)
        {
            string xml = auftrag.AuftragDetail?.ElsterXml;
            string absender = string.Join(", ", new[] { fallArt.GetAbsName(xml), fallArt.GetAbsStr(xml), $"{fallArt.GetAbsPlz(xml)} {fallArt.GetAbsOrt(xml)}".Trim() }.Where(t => t != string.Empty));
            if (auftrag.GesendetAm == null && absender != string.Empty)
            {
                SetzeText(auftrag, "DatenLieferant", absender, e => !e.HasElements);
            }
        }

        /// <summary>
        /// Sets the assessment key of the filing (Rueckuebermittlung/Bescheid, ELSTER's yes/no:
        /// 1 = assessment data wanted, 2 = not) from the job's flag. Filings without the key stay
        /// as they are, and so does a sent filing shown in the preview.
        /// </summary>
        public void AktualisiereBescheidschlüssel(Auftrag auftrag, FallArtBase fallArt, Versandweg versandweg, bool vorschau)
        {
            if (!vorschau || auftrag.GesendetAm == null)
            {
                string wert = auftrag.BescheidAngefordert ? "1" : "2";
                SetzeText(auftrag, "Bescheid", wert, e => e.Parent?.Name.LocalName == "Rueckuebermittlung");
            }
        }

        /// <summary>
        /// The ERiC print preview of the filing (with its preview marks), or null when ERiC rejects
        /// the data; the error code and text are then left on the job. No certificate is needed
        /// for a preview, so the PIN is not used.
        /// </summary>
        public byte[] GibDruckvorschau(Auftrag auftrag, string passwort)
        {
            EricErgebnis ergebnis = EricTransmission.Druckvorschau(auftrag.AuftragDetail?.ElsterXml);
            if (!ergebnis.Erfolgreich)
            {
                auftrag.EricFehlercode = ergebnis.FehlerCode;
                auftrag.EricFehlertext = ergebnis.Fehlertext;
            }

            return ergebnis.Pdf;
        }

        /// <summary>
        /// Lets the user edit the send settings of an unsent job (sender address, certificate,
        /// assessment request) and saves them.
        /// </summary>
        public void EinstellungenBearbeiten(Auftrag auftrag)
        {
            string xml = auftrag.AuftragDetail?.ElsterXml;
            FallArtBase meta = FallArtBase.CreateMetaInformation(auftrag.Fallart, xml, auftrag.Jahr);
            string[] beschriftungen = { "Name", "Straße", "PLZ", "Ort" };
            string[] werte = { meta.GetAbsName(xml), meta.GetAbsStr(xml), meta.GetAbsPlz(xml), meta.GetAbsOrt(xml) };
            TextBox[] adresse = werte.Select((w, i) => new TextBox { Name = beschriftungen[i], Text = w, Width = 300 }).ToArray();
            var zertifikat = new ComboBox { Name = "Zertifizierung", DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
            zertifikat.Items.AddRange(Enum.GetValues(typeof(Signaturtypen)).Cast<object>().ToArray());
            zertifikat.SelectedItem = auftrag.Signaturtyp;
            var bescheid = new CheckBox { Name = "Bescheid", Text = "Bescheiddaten anfordern", Checked = auftrag.BescheidAngefordert, AutoSize = true };

            var tabelle = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, Padding = new Padding(8) };
            tabelle.Controls.Add(new Label { Text = "Absenderadresse", Font = new System.Drawing.Font(Control.DefaultFont, System.Drawing.FontStyle.Bold), AutoSize = true }, 0, 0);
            for (int i = 0; i < adresse.Length; i++)
            {
                tabelle.Controls.Add(new Label { Text = beschriftungen[i] + ":", AutoSize = true }, 0, i + 1);
                tabelle.Controls.Add(adresse[i], 1, i + 1);
            }

            tabelle.Controls.Add(new Label { Text = "Zertifizierung:", AutoSize = true }, 0, 5);
            tabelle.Controls.Add(zertifikat, 1, 5);
            tabelle.Controls.Add(bescheid, 1, 6);

            using (Form dialog = Dialog("Elster - Versandoptionen", tabelle, "OK", 450, 270))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }

            auftrag.Signaturtyp = (Signaturtypen)zertifikat.SelectedItem;
            auftrag.BescheidAngefordert = bescheid.Checked;
            try
            {
                // Without (well-formed) XML there is no sender address to keep.
                if (!string.IsNullOrEmpty(xml))
                {
                    auftrag.AuftragDetail.ElsterXml = meta.SetzeAbsender(xml, adresse.Select(t => t.Text.Trim()).ToArray());
                }
            }
            catch (XmlException)
            {
            }

            AktualisiereBescheidschlüssel(auftrag, meta, Versandweg.Datenträgerübertragung, false);
            auftrag.BearbeitetAm = DateTime.Now;
            _ElsterContext.SaveChanges();
        }

        /// <summary>
        /// Lists the jobs; on confirmation each goes to ERiC. A sent job gets Versendet, its send
        /// date, a new message id, the transfer ticket, the replies, the protocol PDF and the
        /// sending employee; a rejected one gets NichtGesendet with the error code, text and
        /// ERiC's reply, and the rejections are listed afterwards.
        /// </summary>
        public void ZeigeSendedialogAn(List<Auftrag> aufträge)
        {
            if (aufträge.Count == 0)
            {
                MessageBox.Show("Es ist kein versendbarer Auftrag ausgewählt.", "Elster-Versand");
                return;
            }

            var liste = new ListView { Name = "Auftraege", View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };
            foreach (string spalte in new[] { "Mandant", "Nummer", "Fallart", "Jahr", "Zeitraum", "Steuernummer" })
            {
                liste.Columns.Add(spalte, 120);
            }

            foreach (Auftrag auftrag in aufträge)
            {
                liste.Items.Add(new ListViewItem(new[] { auftrag.Kurzname, auftrag.Nummer, auftrag.Fallart.Description(), auftrag.Jahr.ToString(), auftrag.Zeitraum.Description(), auftrag.Steuernummer }));
            }

            using (Form dialog = Dialog("Elster-Versand", liste, "Senden", 760, 300))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }

            var abgelehnt = new StringBuilder();
            foreach (Auftrag auftrag in aufträge)
            {
                if (!Sende(auftrag))
                {
                    abgelehnt.AppendLine($"{auftrag.Kurzname} {auftrag.Fallart.Description()} {auftrag.Jahr}: {auftrag.EricFehlertext}");
                }
            }

            if (abgelehnt.Length > 0)
            {
                MessageBox.Show("Nicht versendet:\n\n" + abgelehnt, "Elster-Versand", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public void Dispose()
        {
        }

        private bool Sende(Auftrag auftrag)
        {
            FallArtBase meta = FallArtBase.CreateMetaInformation(auftrag.Fallart, auftrag.AuftragDetail.ElsterXml, auftrag.Jahr);
            AktualisiereAbsenderadresse(auftrag, meta);
            AktualisiereBescheidschlüssel(auftrag, meta, Versandweg.Datenträgerübertragung, false);

            EricErgebnis ergebnis = EricTransmission.Send(auftrag.AuftragDetail.ElsterXml, auftrag.Testfall);
            auftrag.AuftragDetail.RueckgabeXml = ergebnis.RueckgabeXml;
            auftrag.EricFehlercode = ergebnis.Erfolgreich ? (int?)null : ergebnis.FehlerCode;
            auftrag.EricFehlertext = ergebnis.Fehlertext;
            if (!ergebnis.Erfolgreich)
            {
                auftrag.Status = Status.NichtGesendet;
                return false;
            }

            auftrag.Status = Status.Versendet;
            auftrag.GesendetAm = ergebnis.Sendedatum;
            auftrag.Guid = Guid.NewGuid();
            auftrag.Transferticket = ergebnis.Transferticket;
            auftrag.MitarbeiterId = _EmployeeId;
            auftrag.AuftragDetail.ServerXml = ergebnis.ServerXml;

            // Stored the way the list reads it back (system default code page).
            auftrag.AuftragDetail.PdfDaten = Encoding.Default.GetString(ergebnis.Pdf);
            return true;
        }

        /// <summary>
        /// Sets the text of the first element of that local name that fits; the XML stays as it is
        /// when there is none or when it is not well-formed.
        /// </summary>
        private static void SetzeText(Auftrag auftrag, string name, string wert, Func<XElement, bool> passt)
        {
            string xml = auftrag.AuftragDetail?.ElsterXml;
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            try
            {
                XDocument dokument = XDocument.Parse(xml, LoadOptions.PreserveWhitespace);
                XElement element = dokument.Descendants().FirstOrDefault(e => e.Name.LocalName == name && passt(e));
                if (element != null && element.Value != wert)
                {
                    element.Value = wert;
                    auftrag.AuftragDetail.ElsterXml = dokument.Declaration + dokument.ToString(SaveOptions.DisableFormatting);
                }
            }
            catch (XmlException)
            {
            }
        }

        /// <summary>
        /// A dialog of that client size with the content above an OK button (text ok) and "Abbrechen".
        /// </summary>
        private static Form Dialog(string titel, Control inhalt, string ok, int breite, int höhe)
        {
            var dialog = new Form { Text = titel, StartPosition = FormStartPosition.CenterParent, ClientSize = new System.Drawing.Size(breite, höhe), MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false };
            var knöpfe = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var abbrechen = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            var bestätigen = new Button { Text = ok, DialogResult = DialogResult.OK };
            knöpfe.Controls.AddRange(new Control[] { abbrechen, bestätigen });
            dialog.Controls.Add(inhalt);
            dialog.Controls.Add(knöpfe);
            dialog.AcceptButton = bestätigen;
            dialog.CancelButton = abbrechen;
            return dialog;
        }
    }
}
