// Stand-in for the host program's PDF helpers (the host program is not here); the work is done with PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Dorrinex.Windows.PDFBase;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using PdfViewer;
using TallComponents.PDF.Shapes;

namespace DRAVABEX.Druck.PDFHelper
{
    public static class PDFHelper
    {
        /// <summary>Writes inFile to outFile without the text-showing operators whose text contains one of the texts.</summary>
        public static void EraseText(string inFile, string outFile, List<string> texts)
        {
            PdfDocument doc = PdfReader.Open(inFile, PdfDocumentOpenMode.Modify);
            foreach (PdfPage page in doc.Pages)
            {
                CSequence content = ContentReader.ReadContent(page);
                PdfDictionary font = null;
                var weg = new List<CObject>();
                foreach (COperator op in content.OfType<COperator>())
                {
                    if (op.OpCode.Name == "Tf")
                    {
                        font = page.Resources.Elements.GetDictionary("/Font")?.Elements.GetDictionary(((CName)op.Operands[0]).Name);
                    }
                    else if (op.OpCode.Name == "Tj" || op.OpCode.Name == "TJ" || op.OpCode.Name == "'" || op.OpCode.Name == "\"")
                    {
                        string text = Decode(font, op.Operands[op.Operands.Count - 1]);
                        if (texts.Any(t => text.Contains(t)))
                        {
                            weg.Add(op);
                        }
                    }
                }
                if (weg.Count > 0)
                {
                    weg.ForEach(o => content.Remove(o));
                    page.Contents.ReplaceContent(content);
                }
            }
            doc.Save(outFile);
        }

        /// <summary>Writes inFile to outFile with the text drawn on the selected pages; X, Y in points from the bottom left.</summary>
        public static void SetTextShape(string inFile, string outFile, TextShape shape, PageSelection pages)
        {
            PdfDocument doc = PdfReader.Open(inFile, PdfDocumentOpenMode.Modify);
            XFont font = PdfTools.Font(shape.FontSize, shape.Font.Name.Contains("Bold"));
            foreach (PdfPage page in doc.Pages.Cast<PdfPage>().Take(pages == PageSelection.First ? 1 : int.MaxValue))
            {
                using (XGraphics g = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                {
                    g.DrawString(shape.Text, font, XBrushes.Black, shape.X, page.Height.Point - shape.Y);
                }
            }
            doc.Save(outFile);
        }

        /// <summary>The text of a string operand (or array of strings) through the font's ToUnicode map; bytes as Latin-1 without one.</summary>
        private static string Decode(PdfDictionary font, CObject operand)
        {
            var strings = operand is CArray array ? array.OfType<CString>() : new[] { operand as CString };
            string raw = string.Concat(strings.Where(s => s != null).Select(s => s.Value));
            var map = new Dictionary<int, string>();
            PdfDictionary cmap = font?.Elements.GetDictionary("/ToUnicode");
            if (cmap?.Stream != null)
            {
                string text = Encoding.ASCII.GetString(cmap.Stream.UnfilteredValue);
                foreach (Match sec in Regex.Matches(text, @"begin(bfchar|bfrange)(.*?)end\1", RegexOptions.Singleline))
                {
                    bool range = sec.Groups[1].Value == "bfrange";
                    foreach (Match m in Regex.Matches(sec.Groups[2].Value, range ? @"<(\w+)>\s*<(\w+)>\s*<(\w+)>" : @"<(\w+)>\s*<(\w+)>"))
                    {
                        int lo = Hex(m.Groups[1].Value), hi = range ? Hex(m.Groups[2].Value) : lo;
                        string dst = m.Groups[range ? 3 : 2].Value;
                        for (int c = lo; c <= hi; c++)
                        {
                            map[c] = dst.Length > 4 ? string.Concat(Enumerable.Range(0, dst.Length / 4).Select(i => (char)Hex(dst.Substring(i * 4, 4))))
                                : ((char)(Hex(dst) + c - lo)).ToString();
                        }
                    }
                }
            }
            int width = font?.Elements.GetName("/Subtype") == "/Type0" ? 2 : 1;
            var result = new StringBuilder();
            for (int i = 0; i + width <= raw.Length; i += width)
            {
                int code = width == 2 ? raw[i] << 8 | raw[i + 1] : raw[i];
                result.Append(map.TryGetValue(code, out string s) ? s : ((char)code).ToString());
            }
            return result.ToString();
        }

        private static int Hex(string hex)
        {
            return Convert.ToInt32(hex, 16);
        }
    }

    public class CPDFConvert
    {
        /// <summary>Writes a PDF with the text of the HTML file (tags left out) to pdfFile (empty: beside the HTML file).</summary>
        public void HTMLToPdf(string htmlFile, ref string pdfFile, int quality)
        {
            if (string.IsNullOrEmpty(pdfFile))
            {
                pdfFile = Path.ChangeExtension(htmlFile, ".pdf");
            }
            string html = Regex.Replace(File.ReadAllText(htmlFile), @"<(script|style|head)\b.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<(br|/p|/div|/tr|/h\d|/li|/table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            string text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty));
            var lines = text.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0);
            File.WriteAllBytes(pdfFile, PdfTools.TextPdf(Path.GetFileNameWithoutExtension(htmlFile), lines));
        }
    }
}
