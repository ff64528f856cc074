/*
 * Builds a support archive for one Elster order. ErzeugeSupportfall writes several items into a
 * temporary folder under local application data: the order's stored XML and PDF, its decision
 * record, the Eric log, a serialized AuftragDetail and any matching unread portal messages. It
 * zips that folder into the Protokolle folder of the data path and then removes the temporary
 * folder. Errors while filling and zipping the folder are logged and shown in a message box rather
 * than thrown. The context passed in is used only for the raw SQL lookup of the decision record
 * and is not disposed here.
 */
using System;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Forms;
using Basis.Tools;
using Basis.Windows.Forms;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using DRAVABEX.Applications.Global.Portal;

namespace Elrovia.Elster.Versendeliste
{
    internal class Supporthelper
    {
        private readonly ElroviaSettings _ElroviaSettings;
        private readonly Auftrag _Auftrag;
        private ElsterContext _ElsterContext;

        public Supporthelper(Auftrag auftrag, ElroviaSettings settings, ElsterContext ctx)
        {
            _Auftrag = auftrag;
            _ElroviaSettings = settings;
            _ElsterContext = ctx;
        }

        public void ErzeugeSupportfall()
        {
            // The folder is named after the order id, e.g. Falldaten_42 for id 42. CreateDirectory
            // returns an existing folder instead of failing.
            var dirFalldaten = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format("Falldaten_{0}", _Auftrag.Id)));
            // The archive name joins year, number, person id, the Unterfallart name of Fallart and
            // TypSteuerpflicht with underscores. A Fallart with no matching enum name gives an
            // empty segment, since Enum.GetName returns null.
            var filenameSupportfall = Path.Combine(_ElroviaSettings.DataPath(), "Protokolle", string.Format("{0}_{1}_{2}_{3}_{4}_Elsterarchiv.zip", _Auftrag.Jahr, _Auftrag.Nummer, _Auftrag.PersonId, Enum.GetName(typeof(Unterfallart), _Auftrag.Fallart), _Auftrag.TypSteuerpflicht));
            try
            {
                // SchreibeDatei skips content without a value, so missing XML, PDF or decision
                // data simply leaves that file out of the archive.
                SchreibeDatei(Path.Combine(dirFalldaten.FullName, "Elster.xml"), _Auftrag.AuftragDetail.ElsterXml);
                SchreibeDatei(Path.Combine(dirFalldaten.FullName, "Serverantwort.xml"), _Auftrag.AuftragDetail.ServerXml);
                SchreibeDatei(Path.Combine(dirFalldaten.FullName, "Rückgabe.xml"), _Auftrag.AuftragDetail.RueckgabeXml);
                SchreibeDatei(Path.Combine(dirFalldaten.FullName, "Protokoll.pdf"), _Auftrag.AuftragDetail.PdfDaten);
                SchreibeDatei(Path.Combine(dirFalldaten.FullName, "Bescheiddatensatz.txt"), GibBescheiddatensatz(_Auftrag.Id));

                var logFilename = Path.Combine(_ElroviaSettings.ElsterLogPath, "eric.log");
                if (File.Exists(logFilename))
                    File.Copy(logFilename, Path.Combine(dirFalldaten.FullName, "Eric.log"));

                // These arguments allow an unlimited object graph, keep extension data and
                // preserve object references, so shared references in the detail graph are written
                // as references. The resolver is built from this assembly.
                var serializerAuftragsDetail = new DataContractSerializer(typeof(AuftragDetail), null, int.MaxValue, false, true,
                                                      null, new AuftragContractResolver(Assembly.GetExecutingAssembly()));
                using (var xmlWriter = XmlWriter.Create(Path.Combine(dirFalldaten.FullName, "Record.xml")))
                {
                    serializerAuftragsDetail.WriteObject(xmlWriter, _Auftrag.AuftragDetail);
                }

                SchreibeDateiFürNachrichten(dirFalldaten);
                ZipFiles.ErzeugeZipFile(dirFalldaten.FullName, filenameSupportfall);
            }
            catch (DirectoryNotFoundException ex)
            {
                WacLog.Trace.TraceEvent(TraceEventType.Error, 1,
                    string.Format("Das Verzeichnis {0} konnte nicht gelöscht werden", dirFalldaten));
                MessageBox.Show("Das Archiv " + filenameSupportfall + " konnte nicht erstellt werden: " + ex.Message);
                return;
            }
            catch (Exception ex)
            {
                WacLog.Trace.TraceEvent(TraceEventType.Error, 1, ex.ToString());
                MessageBox.Show("Das Archiv " + filenameSupportfall + " konnte nicht erstellt werden: " + ex.Message);
                return;
            }
            finally
            {
                // This runs after success and after both catch blocks, including their returns, so
                // the temporary files are removed even when an error was reported.
                if (Directory.Exists(dirFalldaten.FullName)) { dirFalldaten.Delete(true); }
            }

            // Reached only when the archive was written; an error above is reported instead.
            MessageBox.Show("Das Archiv " + filenameSupportfall + " wurde erstellt.");
            Process.Start(Path.Combine(_ElroviaSettings.DataPath(), "Protokolle"));
        }


        private void SchreibeDateiFürNachrichten(DirectoryInfo dirFalldaten)
        {
            // Without a Guid there is nothing to match messages against, so no Messages.txt is
            // written.
            if (_Auftrag.Guid.HasValue == false)
                return;

            // speichere Datensätze wenn es welche gibt
            var MessagesNotProcessed = PortalRequest.GetElsterAntworten(
                    NachrichtenVerarbeitungsstatus.Ungelesen,
                    _Auftrag.PersonId);

            var messages = new XElement("Messages");
            foreach (var nachricht in MessagesNotProcessed)
            {
                // Each unread message for the person can contain several Elster blocks. A block
                // counts only when its first ID descendant equals the order's Guid, and it is then
                // added together with the message id.
                var elsterblocks = XDocument.Parse(nachricht.KundeElement).Descendants().Where(p => p.Name.LocalName == "Elster");
                foreach (var block in elsterblocks)
                {
                    var elsterId = block.Descendants().FirstOrDefault(p => p.Name.LocalName == "ID");
                    if (elsterId == null)
                        continue;

                    // An ID that is not a valid Guid throws FormatException here, which the caller
                    // catches, logs and reports.
                    if (_Auftrag.Guid.Value == (new Guid(elsterId.Value)))
                    {
                        messages.Add(new XElement("Message",
                            new XElement("Id", nachricht.MessageId),
                            block
                            ));
                    }
                }
            }
            var messageFileName = "Messages.txt";
            var messagetext = string.Format("Keine Nachrichten für MeldungsId;{0} gefunden.", _Auftrag.Guid.Value);
            // Once this point is reached, Messages.txt is written with either the collected XML or
            // a line that names the Guid with no match.
            if (messages.HasElements)
                messagetext = messages.ToString();

            SchreibeDatei(Path.Combine(dirFalldaten.FullName, messageFileName), messagetext);
        }

        private void SchreibeDatei(string filename, string content)
        {
            if (content.HasValue() == false)
                return;

            File.WriteAllText(filename, content, Encoding.Default);
        }

        private string GibBescheiddatensatz(int idElster)
        {
            var sql = "SELECT dbo.TAX_Bescheid_Daten.ElsterBescheiddatensatz \r\n" +
                            "FROM dbo.TAX_Bescheid\r\n" +
                            "\tINNER JOIN dbo.TAX_Bescheid_Daten\r\n" +
                            "\t\tON TAX_Bescheid_Daten.IDBescheid = TAX_Bescheid.ID\r\n" +
                            "WHERE IdElster = @p0";

            // Returns the first row's value, or an empty string when the order has no decision
            // record. With several rows, the rest are ignored.
            foreach (var s in _ElsterContext.Database.SqlQuery<string>(sql, idElster))
            {
                return s;
            }
            return string.Empty;
        }
    }
}
