// Stand-in helper for the outside PDF programs: DejaVu fonts for PDFsharp and plain text PDFs.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace PdfViewer
{
    internal static class PdfTools
    {
        private static readonly object _Lock = new object();

        /// <summary>Font folder: env ELROVIA_FONTDIR, else Debian's fonts-dejavu-core.</summary>
        private static string FontDir => Environment.GetEnvironmentVariable("ELROVIA_FONTDIR") ?? "/usr/share/fonts/truetype/dejavu";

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
            XGraphics g = null;
            double y = 0;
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
            foreach (string line in all)
            {
                if (g == null || y > 800)
                {
                    g?.Dispose();
                    g = XGraphics.FromPdfPage(doc.AddPage());
                    g.DrawString(title ?? string.Empty, titleFont, XBrushes.Black, 42, 60);
                    y = 90;
                }
                g.DrawString(line, font, XBrushes.Black, 42, y);
                y += 12;
            }
            if (g == null)
            {
                g = XGraphics.FromPdfPage(doc.AddPage());
                g.DrawString(title ?? string.Empty, titleFont, XBrushes.Black, 42, 60);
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
                return File.ReadAllBytes(Path.Combine(FontDir, faceName + ".ttf"));
            }
        }
    }
}
