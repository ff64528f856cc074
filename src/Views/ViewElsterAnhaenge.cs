/*
 * Shows a list of message attachments in a read-only grid and opens a double-clicked attachment in
 * a ProtocolView window. The constructor copies the given attachments into a BindingList behind a
 * BindingSource, skipping those whose IdNachricht is -1. On double-click, the current item is read
 * through that same BindingSource and its Base64 content is decoded for display.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Elster.Versendeliste.ProtocolView;

namespace Elrovia.Elster.Versendeliste.Views
{
    public class ViewElsterAnhaenge : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Shared by the constructor and GetCurrentSelectedItem; the grid is bound to it, and the
        /// selected attachment is read from its Current.
        /// </summary>
        BindingSource _ListBindingSource;
        private IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControlAnhaenge;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcName;
        private DevExpress.XtraGrid.Columns.GridColumn gcOriginalName;
        private DevExpress.XtraGrid.Columns.GridColumn gcHerkunft;

        public ViewElsterAnhaenge(IEnumerable<eNachrichtenAnhang> anhaenge)
        {
            InitializeComponent();
            _ListBindingSource = new BindingSource();


            BindingList<eNachrichtenAnhang> datasource = new BindingList<eNachrichtenAnhang>();
            // A null input gives an empty grid.
            if (anhaenge != null)
              foreach (eNachrichtenAnhang item in anhaenge)
                if(item.IdNachricht != -1)
                  datasource.Add(item);
             
            _ListBindingSource.DataSource = datasource;
            gridControlAnhaenge.DataSource = _ListBindingSource;
        }

        private void gridView1_DoubleClick(object sender, EventArgs e)
        {
            eNachrichtenAnhang currentItem = GetCurrentSelectedItem();
           
            if(currentItem != null)
            {
                // Throws FormatException if the string is not valid Base64; the view receives a
                // one-element list holding the decoded bytes.
                byte[] pdfData = Convert.FromBase64String(currentItem.DateiAsBase64String);
                var newPdfForm = new ProtocolView.ProtocolView() { Model = new List<byte[]>() { pdfData} };
                newPdfForm.Show();
            }
        }

        private eNachrichtenAnhang GetCurrentSelectedItem()
        {
            // Null when the list is empty; the cast holds because only eNachrichtenAnhang items
            // are added.
            if (_ListBindingSource.Current == null)
                return null;
            return (eNachrichtenAnhang)_ListBindingSource.Current;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one read-only grid with three columns bound by FieldName, and wires the
        /// DoubleClick handler; gcOriginalName is bound to the Hinweis property.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ViewElsterAnhaenge));
            this.gridControlAnhaenge = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcOriginalName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcHerkunft = new DevExpress.XtraGrid.Columns.GridColumn();
            ((ISupportInitialize)(this.gridControlAnhaenge)).BeginInit();
            ((ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControlAnhaenge
            // 
            this.gridControlAnhaenge.Dock = DockStyle.Fill;
            this.gridControlAnhaenge.Location = new System.Drawing.Point(0, 0);
            this.gridControlAnhaenge.MainView = this.gridView1;
            this.gridControlAnhaenge.Name = "gridControlAnhaenge";
            this.gridControlAnhaenge.Size = new System.Drawing.Size(617, 195);
            this.gridControlAnhaenge.TabIndex = 0;
            this.gridControlAnhaenge.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcName,
            this.gcOriginalName,
            this.gcHerkunft});
            this.gridView1.GridControl = this.gridControlAnhaenge;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsCustomization.AllowColumnMoving = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            this.gridView1.DoubleClick += new EventHandler(this.gridView1_DoubleClick);
            // 
            // gcName
            // 
            this.gcName.Caption = "Datei Name";
            this.gcName.FieldName = "DateiName";
            this.gcName.Name = "gcName";
            this.gcName.Visible = true;
            this.gcName.VisibleIndex = 0;
            // 
            // gcOriginalName
            // 
            this.gcOriginalName.Caption = "Original Name";
            this.gcOriginalName.FieldName = "Hinweis";
            this.gcOriginalName.Name = "gcOriginalName";
            this.gcOriginalName.Visible = true;
            this.gcOriginalName.VisibleIndex = 1;
            // 
            // gcHerkunft
            // 
            this.gcHerkunft.Caption = "Herkunft";
            this.gcHerkunft.FieldName = "ElsterAnhaengeQuelleString";
            this.gcHerkunft.Name = "gcHerkunft";
            this.gcHerkunft.Visible = true;
            this.gcHerkunft.VisibleIndex = 2;
            // 
            // ViewElsterAnhaenge
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(617, 195);
            this.Controls.Add(this.gridControlAnhaenge);
            this.IconOptions.Image = ((System.Drawing.Image)(resources.GetObject("ViewElsterAnhaenge.IconOptions.Image")));
            this.Name = "ViewElsterAnhaenge";
            this.Text = "Elster Anhänge";
            ((ISupportInitialize)(this.gridControlAnhaenge)).EndInit();
            ((ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
