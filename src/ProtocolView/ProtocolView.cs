using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Elrovia.Elster.Versendeliste.ProtocolView
{
    /// <summary>
    /// Shows one or several PDF documents, one tab each. The pages are not drawn yet: each tab
    /// names its document and page count.
    /// </summary>
    public class ProtocolView : Form
    {
        private readonly TabControl _Tabs;
        private List<byte[]> _Model;

        public ProtocolView()
        {
            Text = "Protokoll";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(800, 900);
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

        private void ZeigeDokumente()
        {
            _Tabs.TabPages.Clear();
            if (_Model == null)
            {
                return;
            }

            for (int i = 0; i < _Model.Count; i++)
            {
                int seiten = ZaehleSeiten(_Model[i]);
                var page = new TabPage($"Dokument {i + 1}");
                page.Controls.Add(new Label
                {
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Text = seiten > 0 ? $"PDF-Dokument, {seiten} Seite(n)" : "PDF-Dokument"
                });
                _Tabs.TabPages.Add(page);
            }
        }

        /// <summary>
        /// Counts the page objects ("/Type /Page", not "/Pages"); 0 when none can be seen.
        /// </summary>
        private static int ZaehleSeiten(byte[] pdf)
        {
            if (pdf == null)
            {
                return 0;
            }

            // Latin-1 maps each byte to one character.
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(pdf);
            return Regex.Matches(text, @"/Type\s*/Page(?![A-Za-z])").Count;
        }
    }
}
