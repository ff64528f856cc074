// Stand-in for the archive's client library (the archive server is not here): a folder under ElroviaSettings.ArchivRoot.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Elrovia;
using Interop.WACyDMSInterface;

namespace DRAVABEX.Applications.Global.Docuware
{
    /// <summary>Each stored document is a folder &lt;ArchivRoot&gt;\&lt;yyyyMMdd-HHmmss-id&gt; with its files and Index.xml.</summary>
    public class DocuwareHelper
    {
        private string _Root;

        public enum StoreFilesSource
        {
            ElsterList
        }

        public void Login()
        {
            _Root = Directory.CreateDirectory(new ElroviaSettings().ArchivRoot).FullName;
        }

        public void Logout()
        {
            _Root = null;
        }

        public void StoreFiles(string[] files, ref Document doc, string customData, bool flag1, bool flag2, StoreFilesSource source, bool mitIndexPflege, bool toBasket)
        {
            if (_Root == null)
            {
                throw new InvalidOperationException("Nicht am Archiv angemeldet.");
            }
            string dir = Directory.CreateDirectory(Path.Combine(_Root, UniqueFolder.Name())).FullName;
            foreach (string file in files)
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
            }
            new XElement("Dokument",
                new XAttribute("ClientID", doc.ClientID), new XAttribute("ArchivingClerkID", doc.ArchivingClerkID),
                new XAttribute("ResponsibleClerkID", doc.ResponsibleClerkID), new XAttribute("Year", doc.Year),
                new XAttribute("Key", doc.Key ?? string.Empty), new XAttribute("Name", doc.Name ?? string.Empty),
                new XAttribute("ArchivingDate", doc.ArchivingDate), new XAttribute("Register", doc.Register ?? string.Empty),
                new XAttribute("CustomData", customData ?? string.Empty), new XAttribute("Source", source),
                new XAttribute("MitIndexPflege", mitIndexPflege), new XAttribute("Briefkorb", toBasket),
                files.Select(f => new XElement("Datei", Path.GetFileName(f))))
                .Save(Path.Combine(dir, "Index.xml"));
        }
    }
}
