using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PdfViewer;

namespace Elrovia.Elster.Versendeliste.ProtocolView
{
    /// <summary>
    /// Shows one or several PDF documents, one tab each, their pages one below the other.
    /// </summary>
    public class ProtocolView : Form
    {
        private readonly TabControl _Tabs;
        private List<byte[]> _Model;

        public ProtocolView()
        {
            Text = "Protokoll";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(880, 900);
            _Tabs = new TabControl { Dock = DockStyle.Fill };
            Controls.Add(_Tabs);
        }

        /// <summary>
        /// The PDF documents as bytes.
        /// </summary>
        public List<byte[]> Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                ZeigeDokumente();
            }
        }

        /// <summary>
        /// A tab per document; a document that cannot be read shows the reason instead of pages.
        /// </summary>
        private void ZeigeDokumente()
        {
            _Tabs.TabPages.Clear();
            for (int i = 0; i < (_Model?.Count ?? 0); i++)
            {
                var page = new TabPage($"Dokument {i + 1}");
                var ansicht = new PdfPageView { Dock = DockStyle.Fill };
                try
                {
                    ansicht.LoadPdf(_Model[i]);
                    page.Controls.Add(ansicht);
                }
                catch (InvalidDataException ex)
                {
                    ansicht.Dispose();
                    page.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = ex.Message });
                }

                _Tabs.TabPages.Add(page);
            }
        }
    }
}
