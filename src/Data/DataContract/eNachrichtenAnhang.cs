using System.ComponentModel.DataAnnotations.Schema;

namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// Attachment of an electronic message or objection (dbo.eNachrichtDateianhang), or one taken
    /// from the ELSTER XML of a job.
    /// </summary>
    public class eNachrichtenAnhang
    {
        public int Id { get; set; }

        /// <summary>Message or objection id; -1 marks a placeholder.</summary>
        public int? IdNachricht { get; set; }

        /// <summary>2 = objection.</summary>
        public int? NachrichtenTyp { get; set; }

        public string DateiName { get; set; }

        public string Hinweis { get; set; }

        public string DateiAsBase64String { get; set; }

        /// <summary>Source of the attachment; 2 = taken from the ELSTER XML.</summary>
        public int? ElsterAnhaengeQuelle { get; set; }

        [NotMapped]
        public string ElsterAnhaengeQuelleString
        {
            get
            {
                if (ElsterAnhaengeQuelle == null)
                {
                    return string.Empty;
                }

                return ElsterAnhaengeQuelle == 2 ? "Elster-Datensatz" : "Elster-Nachricht";
            }
        }
    }
}
