/*
 * Gathers stored PDF protocols and shows them together in a ProtocolView dialog. One overload
 * loads orders by id from the ElsterContext database and converts each order's PdfDaten text to
 * bytes. The other takes byte arrays that are already prepared. Both return false without opening
 * a dialog when no PDF remains, and return true once ShowDialog returns.
 */
using System.Collections.Generic;
using System.Linq;
using Basis.Tools;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Elster.Versendeliste.ProtocolView;

namespace Elrovia.Elster.Versendeliste
{
    public class ProtokollHelper
    {
        public bool ZeigeProtokolleAn(List<int> elsterIds)
        {
            WacLog.Trace.TraceInformation("Elsterprotokolle anzeigen", elsterIds);

            ElroviaSettings elroviaSettings = new ElroviaSettings();
            var PdfList = new List<byte[]>();

            using (var context = new ElsterContext(elroviaSettings.ConnectionString))
            {
                context.Database.Log = WacLog.Trace.TraceInformation;
                // Ids with no order, no AuftragDetail or no PDF text are logged and skipped, so
                // the list can hold fewer entries than elsterIds. A duplicate id adds the same PDF
                // twice.
                foreach (var elsterId in elsterIds)
                {
                    Auftrag auftrag = context.Aufträge.Find(elsterId);                    
                    if (auftrag == null)
                    {
                        WacLog.Trace.TraceInformation($"Auftrag für Id:{elsterId} wurde nicht gefunden.");
                        continue;
                    }
                    if (auftrag.AuftragDetail == null)
                    {
                        WacLog.Trace.TraceInformation($"AuftragsDetails für Id:{elsterId} wurde nicht gefunden.");
                        continue;
                    }
                    if (auftrag.AuftragDetail.PdfDaten.HasValue() == false)                    
                    {
                        WacLog.Trace.TraceInformation($"AuftragsDetail für Id:{elsterId} enthält keine Pdf- Daten.");
                        continue;
                    }

                    // The PDF is stored as a string, and this turns it back into bytes with the
                    // system default encoding.
                    byte[] bytesPdf = System.Text.Encoding.Default.GetBytes(auftrag.AuftragDetail.PdfDaten);
                    PdfList.Add(bytesPdf);
                }
            }

            if (PdfList.Any() == false) { return false; }
            
            var pv = new ProtocolView.ProtocolView { Model = PdfList};
            pv.ShowDialog();
            return true;
                            
        }

        public bool ZeigeProtokolleAn(List<byte[]> bytesPdf)
        {
            WacLog.Trace.TraceInformation("Elsterprotokolle anzeigen");
                                            
            if (bytesPdf.Any() == false) { return false; }

            var pv = new ProtocolView.ProtocolView { Model = bytesPdf };
            pv.ShowDialog();
            return true;

        }
    }
}
