// Stand-in for the host program's PDF base library (the host program is not here); previews are plain text PDFs.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PdfViewer;

namespace Dorrinex.Windows.PDFBase
{
    public enum PageSelection
    {
        First
    }

    /// <summary>Base of the preview creators: content.xml lies beside the folder "preview" that receives preview.pdf.</summary>
    public abstract class PreviewPdfCreatorBase
    {
        /// <summary>True when preview.pdf is missing or older than content.xml.</summary>
        public bool IsPdfCreationNecessary(string contentXmlPath)
        {
            string pdf = Path.Combine(Path.GetDirectoryName(contentXmlPath), "preview", "preview.pdf");
            return !File.Exists(pdf) || File.GetLastWriteTimeUtc(pdf) < File.GetLastWriteTimeUtc(contentXmlPath);
        }

        /// <summary>Creates preview.pdf in previewFolder with the text of the content.xml beside it (one line per value).</summary>
        public void CreatePreviewPdf(string previewFolder, string arg1, string arg2)
        {
            string content = Path.Combine(Path.GetDirectoryName(previewFolder), "content.xml");
            if (!File.Exists(content))
            {
                throw new FileNotFoundException("content.xml nicht gefunden.", content);
            }
            var lines = XDocument.Load(content).Descendants().Where(e => !e.HasElements && e.Value.Trim().Length > 0)
                .Select(e => e.Name.LocalName + ": " + e.Value.Trim());
            Directory.CreateDirectory(previewFolder);
            File.WriteAllBytes(Path.Combine(previewFolder, "preview.pdf"), PdfTools.TextPdf(GetType().Name.Replace("PDFCreator", string.Empty) + " - Vorschau", lines));
        }
    }
}
