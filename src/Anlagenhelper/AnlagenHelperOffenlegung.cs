/*
 * Shows the disclosure document of an order as a PDF. ZeigeAnlage reads the XBRL file path from
 * the order's stored properties through the WorkItem services. It then finds an .htm or .html file
 * beside that path and writes content.xml into the same folder with the send date and status.
 * Finally it converts the HTML to PDF and opens the PDF bytes in a ProtocolView. GetAnlagen
 * returns an empty list.
 */
namespace Elrovia.Elster.Versendeliste.Anlagenhelper
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Forms;

    using Elrovia.Elster.Versendeliste.Data.DataContract;
    using Elrovia.Framework.Library.WorkItemProperties;

    using DRAVABEX.Extensions;
    using Microsoft.Practices.CompositeUI;
using System.Xml.Linq;

    internal class AnlagenHelperOffenlegung : AnlagenHelper
        {
        /// <summary>
        /// Supplies the PropertyLoaderService and IPropertySerializer used to read the order's
        /// stored properties.
        /// </summary>
        private readonly WorkItem _WorkItem;
        public AnlagenHelperOffenlegung(Auftrag auftrag, WorkItem workItem) : base(auftrag)
            {
            this._WorkItem = workItem;
            }

        public override List<string> GetAnlagen()
            {
            return new List<string>();
            }

        public override void ZeigeAnlage()
            {
            try
                {
                // The wait cursor is reset in finally, so it reverts even when an exception
                // escapes.
                Cursor.Current = Cursors.WaitCursor;

                // Dateiname ermitteln
                string valueFileName = GetXbrlFilename(this.Auftrag.DocumentId);

                string fileNameHtml = GetHtmlFilename(valueFileName);
                // GetHtmlFilename has already shown a message on failure, so this only stops.
                if (!fileNameHtml.HasValue()) return;

                // content.xml is written before the conversion, so it is already in the XBRL
                // folder when HTMLToPdf runs.
                this.CreateContentFile(valueFileName, this.Auftrag.GesendetAm, this.Auftrag.Status);

                DRAVABEX.Druck.PDFHelper.CPDFConvert pdfConvert = new DRAVABEX.Druck.PDFHelper.CPDFConvert();
                // The PDF goes beside the XBRL file, e.g. C:\a\b.xbrl becomes C:\a\b.pdf. The path
                // is passed by ref, so the existence check below uses whatever path the converter
                // leaves in it.
                string filenameWithPdf = Path.ChangeExtension(valueFileName, ".pdf");
                pdfConvert.HTMLToPdf(fileNameHtml, ref filenameWithPdf, 99);

                // If no PDF exists, nothing is shown and no message appears.
                if (File.Exists(filenameWithPdf))
                    {
                    ProtocolView.ProtocolView view = new ProtocolView.ProtocolView();
                    view.Model = new List<byte[]> { File.ReadAllBytes(filenameWithPdf) };
                    view.Show();
                    }
                }
            catch (FileNotFoundException ex)
                {
                // Only missing-file and missing-folder errors are caught and turned into the
                // generic message; other exceptions propagate to the caller.
                WacLog.Trace.TraceInformation("Datei " + ex.FileName + " nicht gefunden.");
                ShowMessage();
                }
            catch (DirectoryNotFoundException ex)
                {
                WacLog.Trace.TraceInformation("Verzeichnis " + ex.Message + " nicht gefunden.");
                ShowMessage();
                }
            finally
                {
                Cursor.Current = Cursors.Default;
                }
            }

        /// <summary>
        /// schreibt content.xml in den XBRL-Dateiordner
        /// </summary>
        private bool CreateContentFile(string xbrlFileName, DateTime? datumOffenlegung, Status status)
            {
            // The file sits beside the XBRL file and is overwritten on each call.
            string fileContent = Path.Combine(Path.GetDirectoryName(xbrlFileName), @"content.xml");

            string ads_status = "erstellt";
            // Any status other than Gesendet is reported as erstellt.
            if (status == Status.Gesendet)
                ads_status = "gesendet";

            // A null send date becomes DateTime.MinValue, formatted with the current culture.
            XElement xContent = new XElement("Root",
                                            new XElement("vorschau",
                                                new XElement("ebanzNewOrder", datumOffenlegung.GetValueOrDefault().ToString()),
                                                new XElement("ads_status", ads_status)));
            xContent.Save(fileContent);

            return true;
            }

        private string GetXbrlFilename(int documentId)
            {
            PropertyLoaderService propertyLoaderService = this._WorkItem.Services.Get<PropertyLoaderService>();

            PropertyContainer property = new PropertyContainer(this._WorkItem.Services.Get<IPropertySerializer>(), this._WorkItem.Services.Get<PropertyLoaderService>());
            // Reads the serialized property XML stored for the order's DocumentId and loads it
            // into the container.
            string strXml = propertyLoaderService.GetPropertyString(this.Auftrag.DocumentId);

            property.Populate(strXml);

            string key = "sXBRLFilename";

            // The value stored under this key is the XBRL path from which ZeigeAnlage derives the
            // HTML, content.xml and PDF paths.
            return property.GetProperty<string>(key).Value;
            }

        private string GetHtmlFilename(string xbrlFilename)
            {
            // .htm is preferred; .html is tried only when no .htm file exists.
            string fileName = Path.ChangeExtension(xbrlFilename, ".htm");

            if (File.Exists(fileName))
                {
                return fileName;
                }
            else
                {
                fileName = Path.ChangeExtension(xbrlFilename, ".html");
                if (File.Exists(fileName))
                    return fileName;
                }

            // On failure fileName holds the .html candidate, so the message names that path, and
            // the caller gets an empty string.
            string strErrMsg = "HTML- Datei " + fileName + " nicht gefunden.";
            WacLog.Trace.TraceInformation(strErrMsg);
            MessageBox.Show(strErrMsg);

            return string.Empty;
            }
        }
    }
