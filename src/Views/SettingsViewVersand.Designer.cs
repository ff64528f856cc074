namespace Elrovia.Elster.Versendeliste.Views
{
	partial class SettingsViewVersand
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsViewVersand));
			this.rtbAddress = new Basis.Windows.Forms.RichTextBox();
			this.sepAddress = new Basis.Windows.Forms.SeparationBar();
			this.sepSendInfo = new Basis.Windows.Forms.SeparationBar();
			this.lblCertificate = new Basis.Windows.Forms.Label();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonCancel = new System.Windows.Forms.ToolStripButton();
			this.toolStripLabelTestfall = new System.Windows.Forms.ToolStripLabel();
			this.labelBescheidanforderung = new Basis.Windows.Forms.Label();
			this.labelMitarbeiter = new Basis.Windows.Forms.Label();
			this.labelZertifizierung = new Basis.Windows.Forms.Label();
			this.labelVersendetVon = new Basis.Windows.Forms.Label();
			this.labelDatumGesendet = new Basis.Windows.Forms.Label();
			this.labelGesendetAm = new Basis.Windows.Forms.Label();
			this.labelBescheidJaNein = new Basis.Windows.Forms.Label();
			this.labelMeldungsId = new Basis.Windows.Forms.Label();
			this.txtMeldungsId = new System.Windows.Forms.TextBox();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// rtbAddress
			// 
			this.rtbAddress.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.rtbAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.rtbAddress.Location = new System.Drawing.Point(12, 246);
			this.rtbAddress.Margin = new System.Windows.Forms.Padding(15, 3, 15, 3);
			this.rtbAddress.MaxLength = int.MaxValue;
			this.rtbAddress.Multiline = true;
			this.rtbAddress.Name = "rtbAddress";
			this.rtbAddress.ReadOnly = true;
			this.rtbAddress.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Both;
			this.rtbAddress.Size = new System.Drawing.Size(607, 120);
			this.rtbAddress.TabIndex = 11;
			// 
			// sepAddress
			// 
			this.sepAddress.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.sepAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.sepAddress.Location = new System.Drawing.Point(12, 220);
			this.sepAddress.Name = "sepAddress";
			this.sepAddress.Size = new System.Drawing.Size(607, 20);
			this.sepAddress.TabIndex = 8;
			this.sepAddress.Text = "Absenderadresse";
			// 
			// sepSendInfo
			// 
			this.sepSendInfo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.sepSendInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.sepSendInfo.Location = new System.Drawing.Point(12, 36);
			this.sepSendInfo.Name = "sepSendInfo";
			this.sepSendInfo.Size = new System.Drawing.Size(607, 20);
			this.sepSendInfo.TabIndex = 1;
			this.sepSendInfo.Text = "Programmeinstellungen";
			// 
			// lblCertificate
			// 
			this.lblCertificate.AutoSize = true;
			this.lblCertificate.Location = new System.Drawing.Point(12, 116);
			this.lblCertificate.Name = "lblCertificate";
			this.lblCertificate.Size = new System.Drawing.Size(70, 13);
			this.lblCertificate.TabIndex = 2;
			this.lblCertificate.Text = "Zertifizierung:";
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripButtonCancel,
			this.toolStripLabelTestfall});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(631, 25);
			this.toolStrip1.TabIndex = 16;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripButtonCancel
			// 
			this.toolStripButtonCancel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonCancel.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonCancel.Image")));
			this.toolStripButtonCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonCancel.Name = "toolStripButtonCancel";
			this.toolStripButtonCancel.Size = new System.Drawing.Size(23, 22);
			this.toolStripButtonCancel.Text = "toolStripButton1";
			this.toolStripButtonCancel.Click += new System.EventHandler(this.toolStripButtonCancel_Click);
			// 
			// toolStripLabelTestfall
			// 
			this.toolStripLabelTestfall.ForeColor = System.Drawing.SystemColors.Highlight;
			this.toolStripLabelTestfall.Name = "toolStripLabelTestfall";
			this.toolStripLabelTestfall.Size = new System.Drawing.Size(303, 22);
			this.toolStripLabelTestfall.Text = "Testfall - Daten werden vom Finanzamt nicht verarbeitet";
			// 
			// labelBescheidanforderung
			// 
			this.labelBescheidanforderung.AutoSize = true;
			this.labelBescheidanforderung.Location = new System.Drawing.Point(12, 140);
			this.labelBescheidanforderung.Name = "labelBescheidanforderung";
			this.labelBescheidanforderung.Size = new System.Drawing.Size(111, 13);
			this.labelBescheidanforderung.TabIndex = 17;
			this.labelBescheidanforderung.Text = "Bescheidanforderung:";
			// 
			// labelMitarbeiter
			// 
			this.labelMitarbeiter.AutoSize = true;
			this.labelMitarbeiter.Location = new System.Drawing.Point(145, 93);
			this.labelMitarbeiter.Name = "labelMitarbeiter";
			this.labelMitarbeiter.Size = new System.Drawing.Size(56, 13);
			this.labelMitarbeiter.TabIndex = 18;
			this.labelMitarbeiter.Text = "Mitarbeiter";
			// 
			// labelZertifizierung
			// 
			this.labelZertifizierung.AutoSize = true;
			this.labelZertifizierung.Location = new System.Drawing.Point(145, 116);
			this.labelZertifizierung.Name = "labelZertifizierung";
			this.labelZertifizierung.Size = new System.Drawing.Size(93, 13);
			this.labelZertifizierung.TabIndex = 19;
			this.labelZertifizierung.Text = "mit/ohne Zertifikat";
			// 
			// labelVersendetVon
			// 
			this.labelVersendetVon.AutoSize = true;
			this.labelVersendetVon.Location = new System.Drawing.Point(12, 93);
			this.labelVersendetVon.Name = "labelVersendetVon";
			this.labelVersendetVon.Size = new System.Drawing.Size(77, 13);
			this.labelVersendetVon.TabIndex = 20;
			this.labelVersendetVon.Text = "Gesendet von:";
			// 
			// labelDatumGesendet
			// 
			this.labelDatumGesendet.AutoSize = true;
			this.labelDatumGesendet.Location = new System.Drawing.Point(145, 71);
			this.labelDatumGesendet.Name = "labelDatumGesendet";
			this.labelDatumGesendet.Size = new System.Drawing.Size(38, 13);
			this.labelDatumGesendet.TabIndex = 22;
			this.labelDatumGesendet.Text = "Datum";
			// 
			// labelGesendetAm
			// 
			this.labelGesendetAm.AutoSize = true;
			this.labelGesendetAm.Location = new System.Drawing.Point(12, 71);
			this.labelGesendetAm.Name = "labelGesendetAm";
			this.labelGesendetAm.Size = new System.Drawing.Size(73, 13);
			this.labelGesendetAm.TabIndex = 21;
			this.labelGesendetAm.Text = "Gesendet am:";
			// 
			// labelBescheidJaNein
			// 
			this.labelBescheidJaNein.AutoSize = true;
			this.labelBescheidJaNein.Location = new System.Drawing.Point(145, 140);
			this.labelBescheidJaNein.Name = "labelBescheidJaNein";
			this.labelBescheidJaNein.Size = new System.Drawing.Size(40, 13);
			this.labelBescheidJaNein.TabIndex = 23;
			this.labelBescheidJaNein.Text = "ja/nein";
			// 
			// labelMeldungsId
			// 
			this.labelMeldungsId.AutoSize = true;
			this.labelMeldungsId.Location = new System.Drawing.Point(12, 162);
			this.labelMeldungsId.Name = "labelMeldungsId";
			this.labelMeldungsId.Size = new System.Drawing.Size(63, 13);
			this.labelMeldungsId.TabIndex = 24;
			this.labelMeldungsId.Text = "Meldung Id:";
			// 
			// txtMeldungsId
			// 
			this.txtMeldungsId.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtMeldungsId.Location = new System.Drawing.Point(148, 162);
			this.txtMeldungsId.Name = "txtMeldungsId";
			this.txtMeldungsId.ReadOnly = true;
			this.txtMeldungsId.Size = new System.Drawing.Size(252, 13);
			this.txtMeldungsId.TabIndex = 25;
			this.txtMeldungsId.TabStop = false;
			this.txtMeldungsId.Text = "guid";
			// 
			// SettingsViewVersand
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(631, 378);
			this.Controls.Add(this.txtMeldungsId);
			this.Controls.Add(this.labelMeldungsId);
			this.Controls.Add(this.labelBescheidJaNein);
			this.Controls.Add(this.labelDatumGesendet);
			this.Controls.Add(this.labelGesendetAm);
			this.Controls.Add(this.labelVersendetVon);
			this.Controls.Add(this.labelZertifizierung);
			this.Controls.Add(this.labelMitarbeiter);
			this.Controls.Add(this.labelBescheidanforderung);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.lblCertificate);
			this.Controls.Add(this.rtbAddress);
			this.Controls.Add(this.sepAddress);
			this.Controls.Add(this.sepSendInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsViewVersand";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Elster - Versandoptionen";
			this.Shown += new System.EventHandler(this.SettingsViewVersand_Load);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private Basis.Windows.Forms.RichTextBox rtbAddress;
		private Basis.Windows.Forms.SeparationBar sepAddress;
		private Basis.Windows.Forms.SeparationBar sepSendInfo;
		private Basis.Windows.Forms.Label lblCertificate;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton toolStripButtonCancel;
		private System.Windows.Forms.ToolStripLabel toolStripLabelTestfall;
		private Basis.Windows.Forms.Label labelBescheidanforderung;
		private Basis.Windows.Forms.Label labelMitarbeiter;
		private Basis.Windows.Forms.Label labelZertifizierung;
		private Basis.Windows.Forms.Label labelVersendetVon;
		private Basis.Windows.Forms.Label labelDatumGesendet;
		private Basis.Windows.Forms.Label labelGesendetAm;
		private Basis.Windows.Forms.Label labelBescheidJaNein;
		private Basis.Windows.Forms.Label labelMeldungsId;
		private System.Windows.Forms.TextBox txtMeldungsId;
	}
}
