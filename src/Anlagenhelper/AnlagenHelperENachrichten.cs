/*
 * Loads the attachments of an order's ELSTER messages from the database and either writes them as
 * PDF files to the TEMP folder or shows them in a dialog. GetENachrichtenAnhaenge picks one of two
 * raw SQL queries by the order's Fallart and runs it on the supplied context. GetAnlagen decodes
 * each row's Base64 content to a file and returns the paths. ZeigeAnlage passes the rows to
 * ViewElsterAnhaenge. Both methods query the database anew on each call.
 */
using Basis.Tools;
using Basis.Tools.TypeExtension;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Elster.Versendeliste.Views;

namespace Elrovia.Elster.Versendeliste.Anlagenhelper {
    /// <summary>
    /// Handling für Elster-Nachrichten
    /// </summary>
    internal class AnlagenHelperENachrichten : AnlagenHelper {

        #region Membervariablen
        /// <summary>
        /// Entity Framework context supplied by the caller; the raw SQL runs against its
        /// eNachrichtenAnhaenge set.
        /// </summary>
        private ElsterContext _ElsterContext;
        #endregion
        #region Konstruktor

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="auftrag"></param>
        /// <param name="elsterContext"></param>
        public AnlagenHelperENachrichten(Auftrag auftrag, ElsterContext elsterContext) : base(auftrag) {
            _ElsterContext = elsterContext;
        }

        #endregion

        #region Überschriebene Methoden

        /// <summary>
        /// Holt die Anlagen der Elster-Nachricht.
        /// </summary>
        public override List<string> GetAnlagen() {
            List<string> liste = new List<string>();

            // A null result, which occurs when there is no Auftrag, and an empty result both
            // return the empty list.
            List<eNachrichtenAnhang> eNachrichtenAnhaenge = GetENachrichtenAnhaenge()?.ToList();
            if (eNachrichtenAnhaenge != null && eNachrichtenAnhaenge.Any()) {
                for (int i = 0; i < eNachrichtenAnhaenge.Count(); i++) {
                    if (eNachrichtenAnhaenge[i] != null) {
                        // Path.GetFileName keeps only the last segment of DateiName plus .pdf, so
                        // each file lands directly in TEMP. Two attachments with the same name
                        // share one path: the later write replaces the earlier, and the path is
                        // listed twice.
                        string anhangdateiname = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), Path.GetFileName(eNachrichtenAnhaenge[i].DateiName + ".pdf"));
                        byte[] byteArray = Convert.FromBase64String(eNachrichtenAnhaenge[i].DateiAsBase64String);
                        File.WriteAllBytes(anhangdateiname, byteArray);

                        liste.Add(anhangdateiname);
                    }
                }
            }

            return liste;
        }

        /// <summary>
        /// Holt die Anlagen
        /// </summary>
        public IEnumerable<eNachrichtenAnhang> GetENachrichtenAnhaenge() {
            // Stays null when Auftrag is null, so callers must test for null as well as for
            // emptiness.
            IEnumerable<eNachrichtenAnhang> result = null;
            if (Auftrag != null) {
                string query = "";
                // Fallart values strictly between these two members read attachments of objections
                // (eEinspruch, NachrichtenTyp 2). All other values read eNachricht attachments
                // with any other NachrichtenTyp.
                if (Auftrag.Fallart > Unterfallart.Steuern_tmpUnterfallart_Ende
                    && Auftrag.Fallart < Unterfallart.Steuern_OperatorDaten) {
                    // Anhänge von Einsprüchen
                    query = @"SELECT eNDa.Id AS Id, eNDa.IdNachricht AS IdNachricht, eNDa.NachrichtenTyp AS NachrichtenTyp, eNDa.DateiName AS DateiName, eNDa.Hinweis AS Hinweis, eNDa.DateiAsBase64String AS DateiAsBase64String, eNDa.ElsterAnhaengeQuelle AS ElsterAnhaengeQuelle FROM dbo.eEinspruch eN LEFT JOIN dbo.eNachrichtDateianhang eNDa on eN.EinspruchId = eNDa.IdNachricht AND eNDa.NachrichtenTyp = 2 WHERE eN.ElsterAuftragsId = @idElsterAuftrag ";
                }
                else {
                    // NachrichtenAnhaenge 
                    query = @"SELECT eNDa.Id AS Id, eNDa.IdNachricht AS IdNachricht, eNDa.NachrichtenTyp AS NachrichtenTyp, eNDa.DateiName AS DateiName, eNDa.Hinweis AS Hinweis, eNDa.DateiAsBase64String AS DateiAsBase64String, eNDa.ElsterAnhaengeQuelle AS ElsterAnhaengeQuelle FROM dbo.eNachricht eN LEFT JOIN dbo.eNachrichtDateianhang eNDa on eN.Id = eNDa.IdNachricht AND eNDa.NachrichtenTyp != 2 WHERE eN.idElsterAuftrag = @idElsterAuftrag";
                }
                // The column aliases match the entity property names that SqlQuery maps by. The
                // parameter is bound to Auftrag.Id, and ToList runs the query at once.
                result = _ElsterContext.eNachrichtenAnhaenge.SqlQuery(query, new SqlParameter("@idElsterAuftrag", Auftrag.Id))?.ToList();
            }
            return result;
        }

        /// <summary>
        /// Zeigt die Anlagen an.
        /// </summary>
        public override void ZeigeAnlage() {
            // Writes nothing to disk; when there are no attachments, no dialog opens.
            IEnumerable<eNachrichtenAnhang> eNachrichtenAnhaenge = GetENachrichtenAnhaenge()?.ToList();
            if (eNachrichtenAnhaenge != null && eNachrichtenAnhaenge.Any()) {
                // The using declaration disposes the form once the modal ShowDialog returns.
                using var form = new ViewElsterAnhaenge(eNachrichtenAnhaenge);
                form.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                form.ShowDialog();
            }
        }
        #endregion
    }
}
