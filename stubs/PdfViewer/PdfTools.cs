// Stand-in helper for the outside PDF programs: DejaVu fonts for PDFsharp and plain text PDFs.
using System.Collections.Generic;
using System.IO;
using Elrovia;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace PdfViewer
{
    internal static class PdfTools
    {
        private static readonly object _Lock = new object();

        /// <summary>DejaVu Sans (bold) for any family, single-byte WinAnsi text so the content stream holds plain strings.</summary>
        internal static XFont Font(double size, bool bold = false)
        {
            lock (_Lock)
            {
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new DejaVuResolver();
                }
            }
            return new XFont("DejaVu Sans", size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
        }

        /// <summary>A4 pages with the title and the lines (long lines wrapped), as PDF bytes.</summary>
        internal static byte[] TextPdf(string title, IEnumerable<string> lines)
        {
            var doc = new PdfDocument();
            XFont titleFont = Font(14, true), font = Font(9);
            var all = new List<string>();
            foreach (string line in lines)
            {
                string rest = (line ?? string.Empty).Replace("\t", "    ");
                do
                {
                    all.Add(rest.Length > 95 ? rest.Substring(0, 95) : rest);
                    rest = rest.Length > 95 ? rest.Substring(95) : string.Empty;
                }
                while (rest.Length > 0);
            }
            XGraphics NewPage()
            {
                XGraphics page = XGraphics.FromPdfPage(doc.AddPage());
                page.DrawString(title ?? string.Empty, titleFont, XBrushes.Black, 42, 60);
                return page;
            }
            XGraphics g = NewPage();
            double y = 90;
            foreach (string line in all)
            {
                if (y > 800)
                {
                    g.Dispose();
                    g = NewPage();
                    y = 90;
                }
                g.DrawString(line, font, XBrushes.Black, 42, y);
                y += 12;
            }
            g.Dispose();
            return Save(doc);
        }

        internal static byte[] Save(PdfDocument doc)
        {
            using (var ms = new MemoryStream())
            {
                doc.Save(ms, false);
                return ms.ToArray();
            }
        }

        private sealed class DejaVuResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans", false, italic);
            }

            public byte[] GetFont(string faceName)
            {
                return File.ReadAllBytes(Path.Combine(new ElroviaSettings().FontDir, faceName + ".ttf"));
            }
        }
    }
}
