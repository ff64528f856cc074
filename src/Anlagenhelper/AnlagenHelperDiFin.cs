/*
 * Shows the DiFin preview of an order as a PDF and offers no attachment paths. ZeigeAnlage builds
 * the path of the order's content.xml from the data path and the order's person, year and document
 * ids. When DiFinPDFCreator reports it as necessary, it regenerates the preview in the sibling
 * preview folder. It then loads preview.pdf into a ProtocolView. A missing file or folder is
 * logged and answered with ShowMessage.
 */
using Dorrinex.App.Abschluss.DiFin;
using Dorrinex.App.Abschluss.EBilanz;
using Basis.Tools;
using Basis.Tools.TypeExtension;
using System.Collections.Generic;
using System.IO;
using Elrovia.Elster.Versendeliste.Data.DataContract;

namespace Elrovia.Elster.Versendeliste.Anlagenhelper {
    /// <summary>
    /// Handling für DiFin
    /// </summary>
    internal class AnlagenHelperDiFin : AnlagenHelper {

        #region Konstruktor

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="auftrag"></param>
        public AnlagenHelperDiFin(Auftrag auftrag) : base(auftrag) {
        }

        #endregion

        #region Überschriebene Methoden

        public override List<string> GetAnlagen() {
            // DiFin offers no attachment paths, so callers always get a new, empty list.
            return new List<string>();
        }

        /// <summary>
        /// Zeigt die Anlagen an.
        /// </summary>
        public override void ZeigeAnlage() {

            try {
                string previewdir = "preview";
                string previewpdfname = "preview.pdf";

                DiFinPDFCreator pdfCreator = new DiFinPDFCreator();
                int idperson = Auftrag.PersonId;
                int jahr = Auftrag.Jahr;
                int docnr = Auftrag.DocumentId;
                // Example: PersonId 5, Jahr J and DocumentId 12 give
                // DataPath()\Daten\DiFin\5\J\12\content.xml, so the preview folder becomes
                // ...\12\preview.
                string contentpath = Path.Combine(
                    Path.Combine(
                    new ElroviaSettings().DataPath(), "Daten", "DiFin"

                    , idperson.ToString(), jahr.ToString(), docnr.ToString()),
                    "content.xml");

                // Das Verzeichnis für die Vorschaudatei
                string previewfolder = Path.Combine(Path.GetDirectoryName(contentpath), previewdir);

                // Entsprechend Pdf-Datei ggf. erzeugen.
                if (pdfCreator.IsPdfCreationNecessary(contentpath)) {
                    // When no creation is needed, preview.pdf must already exist in the preview
                    // folder; otherwise ReadAllBytes below throws FileNotFoundException, which the
                    // first catch handles.
                    pdfCreator.CreatePreviewPdf(previewfolder
                        , "", "");
                }

                // Pdf-Datei nun anzeigen
                string pdfpath = Path.Combine(previewfolder, previewpdfname);

                var pdfviewer = new ProtocolView.ProtocolView { Model = new List<byte[]> { File.ReadAllBytes(pdfpath) } };
                pdfviewer.Show();
            }
            catch (FileNotFoundException ex) {
                // Only these two exception types are caught; any other error from the creator or
                // the file read reaches the caller.
                WacLog.Trace.TraceInformation($"Datei {ex.FileName} nicht gefunden.");
                ShowMessage();
            }
            catch (DirectoryNotFoundException ex) {
                WacLog.Trace.TraceInformation($"Verzeichnis {ex.Message} nicht gefunden.");
                ShowMessage();
            }
        }
        #endregion
    }
}
