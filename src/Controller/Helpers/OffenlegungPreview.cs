using Elrovia.Elster.Versendeliste.Data.DataContract;

namespace Elrovia.Elster.Versendeliste.Controller.Helpers
{
    /// <summary>
    /// Checks and preview of a disclosure (Offenlegung) before it is shown or sent.
    /// </summary>
    public class OffenlegungPreview
    {
        /// <summary>
        /// Extra check under the securities trading act. Not written yet: nothing is objected to.
        /// </summary>
        public bool CheckWPHandel(Auftrag auftrag)
        {
            return true;
        }

        /// <summary>
        /// Checks the disclosure settings of the record. Not written yet: nothing is objected to
        /// and the arguments stay as they are.
        /// </summary>
        public bool CheckDirugProperties(Auftrag auftrag, ref bool gesetztWpHandelsgesetz, ref string eBilanzPfad, ref string diFinPfad, ref string istGmbH, ref bool istGmbHCoKG)
        {
            return true;
        }

        /// <summary>
        /// Writes the preview into its own temporary folder and returns the file's path; the two
        /// refs name the reply files of the federal gazette. Not written yet: no preview (null).
        /// </summary>
        public string CreatePreview(string elsterXml, ref string eBilanzPreview, ref string diFinPreview)
        {
            return null;
        }
    }
}
