// Stand-in for the archive's COM document class (the archive is not here).
using System;

namespace Interop.WACyDMSInterface
{
    public class Document
    {
        public int ClientID { get; set; }
        public int ArchivingClerkID { get; set; }
        public int Year { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public DateTime ArchivingDate { get; set; }
        public int ResponsibleClerkID { get; set; }
        public string Register { get; set; }
    }
}
