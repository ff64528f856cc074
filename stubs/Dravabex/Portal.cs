// Stand-in for the client portal's library (the portal server is not here).
using System;
using System.Collections.Generic;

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

    /// <summary>Portal requests. No portal is connected yet: nothing comes in, nothing goes out.</summary>
    public static class PortalRequest
    {
        public static bool IsPortalSbsReweBetaKeyActivated()
        {
            return EnvSwitch.Get("ELROVIA_PORTAL_SBS_BETA");
        }

        public static List<IElsterAntwort> GetElsterAntworten(NachrichtenVerarbeitungsstatus status, int personId)
        {
            return new List<IElsterAntwort>();
        }

        public static void SetElsterAntwortenVerarbeitet(List<IElsterAntwort> antworten)
        {
        }

        public static List<IElsterProtokoll> GetElsterProtokolle(NachrichtenVerarbeitungsstatus status, int personId)
        {
            return new List<IElsterProtokoll>();
        }

        public static void SetElsterProtokolleVerarbeitet(List<IElsterProtokoll> protokolle)
        {
        }

        public static List<IElsterAuftrag> GetElsterAuftraege(NachrichtenVerarbeitungsstatus status, int personId)
        {
            return new List<IElsterAuftrag>();
        }

        public static void SetElsterAuftragVerarbeitet(List<IElsterAuftrag> auftraege)
        {
        }

        public static string DeactivateElsterAdsByAuftragsdatum(int personId, DateTime date)
        {
            return string.Empty;
        }

        public static void SendDatensammlungsNachrichtReorgStatus(DatensammlungStatus status, DatensammlungZusatzinfo zusatzinfo)
        {
        }

        public static bool SendToAuswertungOnlineInit(int personId, string description, int category, DateTime from, DateTime to)
        {
            return false;
        }

        public static bool SendToAuswertungOnline(int personId, List<TransferFileInfo> files, bool flag)
        {
            return false;
        }

        public static bool SendToPortalnachricht(int personId, string subject, List<TransferFileInfo> files, bool flag1, bool flag2)
        {
            return false;
        }
    }
}
