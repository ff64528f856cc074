// Stand-in for the PDF viewer control behind the protocol view: pages rasterised by poppler's pdftoppm.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PdfViewer
{
    public static class PdfRasterizer
    {
        /// <summary>The pages of the PDF as images (pdftoppm, PNG at the given resolution).</summary>
        public static List<Bitmap> Rasterize(byte[] pdf, int dpi = 96)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pdfpages_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllBytes(Path.Combine(dir, "in.pdf"), pdf);
                var info = new ProcessStartInfo("pdftoppm", $"-r {dpi} -png in.pdf page")
                {
                    WorkingDirectory = dir,
                    UseShellExecute = false,
                    RedirectStandardError = true
                };
                using (Process p = Process.Start(info))
                {
                    string error = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                    {
                        throw new InvalidDataException("PDF kann nicht angezeigt werden: " + error.Trim());
                    }
                }
                // page-1.png, page-2.png … (zero-padded for more pages): ordered by the number.
                return Directory.GetFiles(dir, "page-*.png")
                    .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(5)))
                    .Select(f =>
                    {
                        using (var image = Image.FromFile(f))
                        {
                            return new Bitmap(image);
                        }
                    }).ToList();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>Shows the pages of one PDF one below the other, scrollable.</summary>
    public class PdfPageView : FlowLayoutPanel
    {
        public PdfPageView()
        {
            AutoScroll = true;
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            BackColor = Color.DimGray;
        }

        /// <summary>Number of pages shown.</summary>
        public int PageCount => Controls.Count;

        /// <summary>The PDF to show (null clears the view).</summary>
        public void LoadPdf(byte[] pdf)
        {
            foreach (Control c in Controls.Cast<Control>().ToList())
            {
                (c as PictureBox)?.Image?.Dispose();
                c.Dispose();
            }
            Controls.Clear();
            if (pdf == null)
            {
                return;
            }
            foreach (Bitmap page in PdfRasterizer.Rasterize(pdf))
            {
                Controls.Add(new PictureBox { Image = page, Size = page.Size, Margin = new Padding(8) });
            }
        }
    }
}
