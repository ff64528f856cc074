// Stand-in for the host program's PDF helpers (the host program is not here).
using System.Collections.Generic;
using System.IO;
using Dorrinex.Windows.PDFBase;
using TallComponents.PDF.Shapes;

namespace DRAVABEX.Druck.PDFHelper
{
    public static class PDFHelper
    {
        /// <summary>Writes inFile without the given texts to outFile (for now: an unchanged copy).</summary>
        public static void EraseText(string inFile, string outFile, List<string> texts)
        {
            File.Copy(inFile, outFile, true);
        }

        /// <summary>Writes inFile with the text stamped on the selected pages to outFile (for now: an unchanged copy).</summary>
        public static void SetTextShape(string inFile, string outFile, TextShape shape, PageSelection pages)
        {
            File.Copy(inFile, outFile, true);
        }
    }

    public class CPDFConvert
    {
        /// <summary>Converts an HTML file to PDF (no converter yet: writes nothing).</summary>
        public void HTMLToPdf(string htmlFile, ref string pdfFile, int quality)
        {
        }
    }
}
