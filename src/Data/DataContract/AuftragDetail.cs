namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// The documents of a job, a row of dbo.ElsterAuftragDetail sharing the job's Id.
    /// </summary>
    public class AuftragDetail
    {
        public int Id { get; set; }

        /// <summary>The ELSTER submission XML.</summary>
        public string ElsterXml { get; set; }

        /// <summary>The ERiC return XML.</summary>
        public string RueckgabeXml { get; set; }

        /// <summary>The server answer XML.</summary>
        public string ServerXml { get; set; }

        /// <summary>The protocol PDF, its bytes held as an Encoding.Default string.</summary>
        public string PdfDaten { get; set; }
    }
}
