namespace Elrovia.Elster.Versendeliste.ElsterView
{
    partial class ElsterView
    {
        private System.ComponentModel.IContainer components;

        private Basis.Windows.Forms.Browser.DataGridView dgvData;

        private void InitializeComponent()
        {
            this.dgvData = new Basis.Windows.Forms.Browser.DataGridView();
            this.SuspendLayout();
            // 
            // dgvData
            // 
            this.dgvData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvData.Location = new System.Drawing.Point(0, 25);
            this.dgvData.MultiSelect = true;
            this.dgvData.Name = "dgvData";
            this.dgvData.ShowBorder = false;
            this.dgvData.ShowGroupBox = true;
            this.dgvData.Size = new System.Drawing.Size(537, 351);
            this.dgvData.TabIndex = 1;
            // 
            // ElsterView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgvData);
            this.Name = "ElsterView";
            this.Size = new System.Drawing.Size(537, 376);
            this.Controls.SetChildIndex(this.dgvData, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
