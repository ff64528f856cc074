using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;

namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// One ELSTER job, a row of dbo.ElsterAuftrag.
    /// </summary>
    public class Auftrag
    {
        /// <summary>
        /// Archive state (column ArchivStatus): 1 = may be sent to the archive, 2 = stored in the archive.
        /// </summary>
        public enum ArchivStatusEnum
        {
            None = 0,
            InProgress = 1,
            Done = 2,
            InArchivSenden = InProgress,
            InArchivened = Done
        }

        public int Id { get; set; }

        public Status Status { get; set; }

        public Unterfallart Fallart { get; set; }

        public int PersonId { get; set; }

        public int DocumentId { get; set; }

        public int KanzleiId { get; set; }

        public int MitarbeiterId { get; set; }

        public int Jahr { get; set; }

        public SequenceTypes Zeitraum { get; set; }

        public string Steuernummer { get; set; }

        public string Leitsteuernummer { get; set; }

        public int Anlagennummer { get; set; }

        public DateTime? GesendetAm { get; set; }

        public DateTime BearbeitetAm { get; set; }

        public DateTime? BereitgestelltAm { get; set; }

        public int? EricFehlercode { get; set; }

        public string EricFehlertext { get; set; }

        public bool VersandGesperrt { get; set; }

        public ArchivStatusEnum ArchivStatus { get; set; }

        public int? AnzahlAnlagen { get; set; }

        public string Transferticket { get; set; }

        /// <summary>Message id of the transmission.</summary>
        public Guid? Guid { get; set; }

        public TypSteuerpflicht TypSteuerpflicht { get; set; }

        public bool BescheidAngefordert { get; set; }

        public string EricVersion { get; set; }

        public bool BelegeWerdenNachgereicht { get; set; }

        public string Telenummer { get; set; }

        /// <summary>Client number.</summary>
        public string Nummer { get; set; }

        /// <summary>Client short name.</summary>
        public string Kurzname { get; set; }

        public bool Berichtigt { get; set; }

        public bool Testfall { get; set; }

        public Signaturtypen Signaturtyp { get; set; }

        /// <summary>Dauerfristverlängerung.</summary>
        public bool DFV { get; set; }

        /// <summary>Subject, at most 255 characters.</summary>
        public string Betreff { get; set; }

        public int FinanzamtNr { get; set; }

        public decimal? Betrag { get; set; }

        /// <summary>
        /// Documents of the job (dbo.ElsterAuftragDetail, same Id); loaded lazily.
        /// </summary>
        public virtual AuftragDetail AuftragDetail { get; set; }

        /// <summary>Earlier jobs of the same filing, shown as child rows.</summary>
        [NotMapped]
        public HierarchicalElsterObjectList HistoryObjects { get; set; }

        /// <summary>Archive icon shown in the grid.</summary>
        [NotMapped]
        public Image ArchivStatusImage { get; set; }

        /// <summary>Empty cell that the status rule colours.</summary>
        [NotMapped]
        public string StatusObject
        {
            get { return string.Empty; }
        }
    }
}
