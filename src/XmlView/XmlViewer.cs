/*
 * A form that shows XML in a docked WebBrowser control. Setting XmlData parses the text, keeps
 * every top-level node except the XML declaration, writes the result to a temporary .xml file and
 * shows that file in the browser. Navigate shows any given file instead. Closing the form deletes
 * the temporary file.
 */
namespace Elrovia.Elster.Versendeliste.XmlView {

    using System;
    using System.Windows.Forms;
    using System.Xml;
    using System.IO;

    internal class XmlViewer : Basis.Windows.Forms.DefaultKeyForm
    {
        private string _Xml = null;

        public XmlViewer()
        {
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // temporäre Datei löschen
            if (File.Exists(this._FileName))
                File.Delete(this._FileName);
            // ggf. die temporäre Datei ohne Extension .xml
            File.Delete(this._FileName.Substring(0, this._FileName.Length - ".xml".Length));
        }

        /// <summary>
        /// GetTempFileName creates an empty file, and appending ".xml" yields a second name. That
        /// is why OnClosed removes both the .xml file and the name without the extension.
        /// </summary>
        private readonly string _FileName = Path.GetTempFileName()+".xml";
        public string XmlData
        {
            get { return this._Xml; }
            set
            {
                this._Xml = string.Empty;
                var xml = new XmlDocument();
                // With XmlResolver set to null, no external DTDs or entities are resolved while
                // loading.
                xml.XmlResolver = null;
                xml.LoadXml(value);
                foreach (XmlNode node in xml.ChildNodes)
                {
                    // The XML declaration node is named "xml", so this comparison drops it while
                    // keeping all other top-level nodes.
                    if (node.Name.ToLower() != "xml")
                        this._Xml += node.OuterXml;
                }

                File.WriteAllText(this._FileName, this._Xml);
                this.webBrowser.Navigate(this._FileName);
            }
        }

        public void Navigate(string filename)
        {
            this.webBrowser.Navigate(filename);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowser;

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor ge‰ndert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            //
            // webBrowser
            //
            this.webBrowser.AllowNavigation = false;
            this.webBrowser.AllowWebBrowserDrop = false;
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(1037, 715);
            this.webBrowser.TabIndex = 0;
            //
            // XmlViewer
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1037, 715);
            this.Controls.Add(this.webBrowser);
            this.MinimizeBox = false;
            this.Name = "XmlViewer";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Xml - Ansicht";
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

    }
}
