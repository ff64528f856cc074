// Stand-in for the host program's PDF base library (the host program is not here).
using System.IO;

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

        /// <summary>Creates preview.pdf in previewFolder from the content.xml beside it (no renderer yet: checks the input only).</summary>
        public void CreatePreviewPdf(string previewFolder, string arg1, string arg2)
        {
            string content = Path.Combine(Path.GetDirectoryName(previewFolder), "content.xml");
            if (!File.Exists(content))
            {
                throw new FileNotFoundException("content.xml nicht gefunden.", content);
            }
        }
    }
}
