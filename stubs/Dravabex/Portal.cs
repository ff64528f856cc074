// Stand-in for the client portal's library (the portal server is not here): folders under ElroviaSettings.PortalRoot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Elrovia;

namespace DRAVABEX.Applications.Global.Portal
{
    public enum NachrichtenVerarbeitungsstatus
    {
        Ungelesen,
        Ok
    }

    public enum DatensammlungStatus
    {
        Gestartet,
        Beendet
    }

    public enum DatensammlungZusatzinfo
    {
        KeinOnboarding
    }

    public interface IElsterAntwort
    {
        string MessageId { get; }
        string KundeElement { get; }
    }

    public interface IElsterProtokoll
    {
        string MessageId { get; }
        string MeldungId { get; }
        string ProtokollDateiPfadFullName { get; }
    }

    public interface IElsterAuftrag
    {
        int? IdMandant { get; }
        int? IdMitarbeiter { get; }
        string KundeElement { get; }
        PortaldatenMetadaten PortaldatenMetadaten { get; }
    }

    public class PortaldatenMetadaten
    {
        public DateTime Erstellung { get; set; }
        public string Betreff { get; set; }
    }

    public class TransferFileInfo
    {
        public TransferFileInfo(string filePath, string description)
        {
            FilePath = filePath;
            Description = description;
        }

        public string FilePath { get; }
        public string Description { get; }
    }

    public static class PortalStatusHelper
    {
        public static bool PortalAktiviert()
        {
            return EnvSwitch.Get("ELROVIA_PORTAL_ACTIVE");
        }
    }

    /// <summary>
    /// The portal as folders under the portal root. Incoming: Antworten, Protokolle, Auftraege, each
    /// &lt;kind&gt;\&lt;status&gt;\&lt;personId&gt;\&lt;file&gt; (status Ok or Ungelesen; person id 0 asks for all persons).
    /// A reply file is the reply XML (each block's &lt;ID&gt; the job's MeldungsId), its name the message id; a protocol file is &lt;MeldungsId&gt;.zip or .pdf;
    /// a filing file is &lt;Portalauftrag IdMandant IdMitarbeiter Erstellung Betreff&gt; around the filing element.
    /// Set…Verarbeitet moves the files to Verarbeitet\&lt;kind&gt;\&lt;personId&gt;. Outgoing: Ausgang\OneClick and
    /// Ausgang\Nachrichten, one folder per upload or message with Auftrag.xml/Nachricht.xml and the files;
    /// deactivations and reorganisation reports are lines of Deaktivierungen.txt and Reorganisation.txt.
    /// </summary>
    public static class PortalRequest
    {
        private static readonly object _Lock = new object();
        private static readonly Dictionary<int, string> _OneClickInit = new Dictionary<int, string>();

        private static string Root => new ElroviaSettings().PortalRoot;

        /// <summary>A key check: a stand-in never passes it.</summary>
        public static bool IsPortalSbsReweBetaKeyActivated()
        {
            return false;
        }

        public static List<IElsterAntwort> GetElsterAntworten(NachrichtenVerarbeitungsstatus status, int personId)
        {
            return Eingang("Antworten", status, personId).Cast<IElsterAntwort>().ToList();
        }

        public static void SetElsterAntwortenVerarbeitet(List<IElsterAntwort> antworten)
        {
            Verarbeitet(antworten);
        }

        /// <summary>The protocols, each downloaded to a temporary file.</summary>
        public static List<IElsterProtokoll> GetElsterProtokolle(NachrichtenVerarbeitungsstatus status, int personId)
        {
            var protokolle = Eingang("Protokolle", status, personId);
            foreach (Eintrag p in protokolle)
            {
                p.ProtokollDateiPfadFullName = Path.Combine(Path.GetTempPath(), "Portal_" + Guid.NewGuid().ToString("N") + Path.GetExtension(p.Quelle));
                File.Copy(p.Quelle, p.ProtokollDateiPfadFullName);
            }
            return protokolle.Cast<IElsterProtokoll>().ToList();
        }

        public static void SetElsterProtokolleVerarbeitet(List<IElsterProtokoll> protokolle)
        {
            Verarbeitet(protokolle);
        }

        public static List<IElsterAuftrag> GetElsterAuftraege(NachrichtenVerarbeitungsstatus status, int personId)
        {
            var auftraege = Eingang("Auftraege", status, personId);
            foreach (Eintrag a in auftraege)
            {
                XElement root = XElement.Parse(a.KundeElement);
                a.IdMandant = (int?)root.Attribute("IdMandant");
                a.IdMitarbeiter = (int?)root.Attribute("IdMitarbeiter");
                a.PortaldatenMetadaten = new PortaldatenMetadaten { Erstellung = (DateTime?)root.Attribute("Erstellung") ?? File.GetLastWriteTime(a.Quelle), Betreff = (string)root.Attribute("Betreff") ?? string.Empty };
                a.KundeElement = root.Elements().First().ToString();
            }
            return auftraege.Cast<IElsterAuftrag>().ToList();
        }

        public static void SetElsterAuftragVerarbeitet(List<IElsterAuftrag> auftraege)
        {
            Verarbeitet(auftraege);
        }

        /// <summary>Records the deactivation of the person's ADS entries up to that filing date; returns the log line.</summary>
        public static string DeactivateElsterAdsByAuftragsdatum(int personId, DateTime date)
        {
            string line = $"ADS-Einträge der Person {personId} zum Auftragsdatum {date:dd.MM.yyyy HH:mm:ss} deaktiviert.";
            Protokolliere("Deaktivierungen.txt", $"{personId};{date:s};{line}");
            return line;
        }

        public static void SendDatensammlungsNachrichtReorgStatus(DatensammlungStatus status, DatensammlungZusatzinfo zusatzinfo)
        {
            Protokolliere("Reorganisation.txt", $"{DateTime.Now:s};{status};{zusatzinfo}");
        }

        /// <summary>Announces an upload: a new folder with Auftrag.xml; the next upload of the person goes there.</summary>
        public static bool SendToAuswertungOnlineInit(int personId, string description, int category, DateTime from, DateTime to)
        {
            string dir = Ausgang("OneClick", personId);
            new XElement("Auftrag", new XAttribute("PersonId", personId), new XAttribute("Beschreibung", description ?? string.Empty),
                new XAttribute("Kategorie", category), new XAttribute("Von", from.ToString("yyyy-MM-dd")), new XAttribute("Bis", to.ToString("yyyy-MM-dd")))
                .Save(Path.Combine(dir, "Auftrag.xml"));
            lock (_Lock)
            {
                _OneClickInit[personId] = dir;
            }
            return true;
        }

        /// <summary>Uploads the files into the announced folder; false without announcement or with a missing file.</summary>
        public static bool SendToAuswertungOnline(int personId, List<TransferFileInfo> files, bool flag)
        {
            string dir;
            lock (_Lock)
            {
                if (!_OneClickInit.TryGetValue(personId, out dir))
                {
                    return false;
                }
                _OneClickInit.Remove(personId);
            }
            return Lege(dir, "Auftrag.xml", XElement.Load(Path.Combine(dir, "Auftrag.xml")), files);
        }

        public static bool SendToPortalnachricht(int personId, string subject, List<TransferFileInfo> files, bool flag1, bool flag2)
        {
            return Lege(Ausgang("Nachrichten", personId), "Nachricht.xml", new XElement("Nachricht", new XAttribute("PersonId", personId), new XAttribute("Betreff", subject ?? string.Empty)), files);
        }

        private static List<Eintrag> Eingang(string art, NachrichtenVerarbeitungsstatus status, int personId)
        {
            string dir = Path.Combine(Root, art, status.ToString());
            if (!Directory.Exists(dir))
            {
                return new List<Eintrag>();
            }
            return Directory.GetDirectories(dir).Where(d => personId == 0 || Path.GetFileName(d) == personId.ToString())
                .SelectMany(Directory.GetFiles).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new Eintrag
                {
                    Art = art,
                    Quelle = f,
                    MessageId = Path.GetFileNameWithoutExtension(f),
                    MeldungId = Path.GetFileNameWithoutExtension(f),
                    KundeElement = art == "Protokolle" ? null : File.ReadAllText(f)
                }).ToList();
        }

        private static void Verarbeitet<T>(List<T> eintraege)
        {
            foreach (Eintrag e in eintraege.OfType<Eintrag>().Where(e => File.Exists(e.Quelle)))
            {
                if (e.ProtokollDateiPfadFullName != null)
                {
                    File.Delete(e.ProtokollDateiPfadFullName);
                }
                string dir = Path.Combine(Root, "Verarbeitet", e.Art, Path.GetFileName(Path.GetDirectoryName(e.Quelle)));
                Directory.CreateDirectory(dir);
                string ziel = Path.Combine(dir, Path.GetFileName(e.Quelle));
                File.Delete(ziel);
                File.Move(e.Quelle, ziel);
            }
        }

        private static string Ausgang(string art, int personId)
        {
            return Directory.CreateDirectory(Path.Combine(Root, "Ausgang", art, personId.ToString(), UniqueFolder.Name())).FullName;
        }

        /// <summary>Copies the files into dir and lists them in the index file; false when there are none or one is missing.</summary>
        private static bool Lege(string dir, string indexName, XElement index, List<TransferFileInfo> files)
        {
            bool ok = files != null && files.Count > 0;
            foreach (TransferFileInfo file in files ?? new List<TransferFileInfo>())
            {
                bool da = File.Exists(file.FilePath);
                if (da)
                {
                    File.Copy(file.FilePath, Path.Combine(dir, Path.GetFileName(file.FilePath)), true);
                }
                ok &= da;
                index.Add(new XElement("Datei", new XAttribute("Name", Path.GetFileName(file.FilePath)), new XAttribute("Beschreibung", file.Description ?? string.Empty), new XAttribute("Uebertragen", da)));
            }
            index.SetAttributeValue("Gesendet", ok);
            index.Save(Path.Combine(dir, indexName));
            return ok;
        }

        private static void Protokolliere(string datei, string zeile)
        {
            lock (_Lock)
            {
                Directory.CreateDirectory(Root);
                File.AppendAllLines(Path.Combine(Root, datei), new[] { zeile });
            }
        }

        /// <summary>One incoming portal entry (reply, protocol or filing) and the file it came from.</summary>
        private sealed class Eintrag : IElsterAntwort, IElsterProtokoll, IElsterAuftrag
        {
            public string Art { get; set; }
            public string Quelle { get; set; }
            public string MessageId { get; set; }
            public string MeldungId { get; set; }
            public string KundeElement { get; set; }
            public string ProtokollDateiPfadFullName { get; set; }
            public int? IdMandant { get; set; }
            public int? IdMitarbeiter { get; set; }
            public PortaldatenMetadaten PortaldatenMetadaten { get; set; }
        }
    }
}
