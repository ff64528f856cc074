// Stand-in for the host program's PDF helpers (the host program is not here); the work is done with PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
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
        /// <summary>
        /// Writes inFile to outFile without the text-showing operators whose text contains one of the texts; the PDFs
        /// come from PdfTools (single-byte fonts), so the string operands are the plain text.
        /// </summary>
        public static void EraseText(string inFile, string outFile, List<string> texts)
        {
            PdfDocument doc = PdfReader.Open(inFile, PdfDocumentOpenMode.Modify);
            foreach (PdfPage page in doc.Pages)
            {
                CSequence content = ContentReader.ReadContent(page);
                var weg = new List<CObject>();
                foreach (COperator op in content.OfType<COperator>())
                {
                    if (op.OpCode.Name == "Tj" || op.OpCode.Name == "TJ" || op.OpCode.Name == "'" || op.OpCode.Name == "\"")
                    {
                        CObject operand = op.Operands[op.Operands.Count - 1];
                        string text = string.Concat((operand is CArray array ? array : new CSequence { operand }).OfType<CString>().Select(c => c.Value));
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
