/*
 * Shows the EBilanz preview of an order as a PDF and offers no attachment paths. ZeigeAnlage
 * locates the order's content.xml under DataPath()\Daten\EBilanz by person id, year and document
 * id. When EBilanzPDFCreator reports it as necessary, it regenerates the preview in the preview
 * folder beside that file. It then opens preview.pdf from that folder in a ProtocolView. A missing
 * file or directory is logged and followed by ShowMessage.
 */
using Dorrinex.App.Abschluss.EBilanz;
using Basis.Tools;
using System.Collections.Generic;
using System.IO;
using Elrovia.Elster.Versendeliste.Data.DataContract;

namespace Elrovia.Elster.Versendeliste.Anlagenhelper {
    /// <summary>
    /// Handling für EBilanz
    /// </summary>
    internal class AnlagenHelperEBilanz : AnlagenHelper {

        #region Konstruktor

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="auftrag"></param>
        public AnlagenHelperEBilanz(Auftrag auftrag) : base(auftrag) {
        }

        #endregion

        #region Überschriebene Methoden

        /// <summary>
        /// Holt die Anlagen der Elster-Nachricht.
        /// </summary>
        public override List<string> GetAnlagen() {
            // EBilanz offers no attachment paths, so callers always receive a new, empty list.
            return new List<string>();
        }

        /// <summary>
        /// Zeigt die Anlagen an.
        /// </summary>
        public override void ZeigeAnlage() {
            // Only FileNotFoundException and DirectoryNotFoundException are handled below; any
            // other exception propagates.
            try {
                string previewdir = "preview";
                string previewpdfname = "preview.pdf";

                EBilanzPDFCreator pdfCreator = new EBilanzPDFCreator();
                int idperson = Auftrag.PersonId;
                int jahr = Auftrag.Jahr;
                int docnr = Auftrag.DocumentId;

                // Example: PersonId 5, Jahr J and DocumentId 12 give
                // DataPath()\Daten\EBilanz\5\J\12\content.xml; GetDirectoryName then strips
                // content.xml to locate the preview folder.
                string contentpath = Path.Combine(
                    Path.Combine(
                    new ElroviaSettings().DataPath(), "Daten", "EBilanz"
                    , idperson.ToString(), jahr.ToString(), docnr.ToString()),
                    "content.xml");

                // Das Verzeichnis für die Vorschaudatei
                string previewfolder = Path.Combine(Path.GetDirectoryName(contentpath), previewdir);

                // Entsprechen Pdf-Datei ggf. erzeugen.
                if (pdfCreator.IsPdfCreationNecessary(contentpath)) {
                    // If no regeneration is needed, an existing preview.pdf is expected; if it is
                    // absent, the read below fails into the FileNotFoundException handler.
                    pdfCreator.CreatePreviewPdf(previewfolder
                        , "", "");
                }

                // Pdf-Datei nun anzeigen
                string pdfpath = Path.Combine(previewfolder, previewpdfname);

                // The viewer receives the PDF as a single byte array inside a list.
                var pdfviewer = new ProtocolView.ProtocolView { Model = new List<byte[]> { File.ReadAllBytes(pdfpath) } };
                pdfviewer.Show();
            }
            catch (FileNotFoundException ex) {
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
