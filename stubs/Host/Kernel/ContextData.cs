// Stand-in for the host's context of an opened list (file type, person, year, employee, office) and its constants.
namespace Elrovia.Kernel
{
    public class ContextData
    {
        public int Aktentyp { get; set; }

        public int PersonId { get; set; }

        /// <summary>
        /// 0 = all years.
        /// </summary>
        public int Jahr { get; set; }

        public int MitId { get; set; }

        public int ZustKanzlei { get; set; }
    }

    /// <summary>
    /// File types (ContextData.Aktentyp); any other value is a single client's file.
    /// </summary>
    public class AktentypBasis
    {
        public const int Kanzlei = 1;
        public const int ASPMandant = 2;
        public const int Mitarbeiter = 3;
        public const int Zentral = 4;
    }

    /// <summary>
    /// Case types of the host beside the ELSTER codes (compared as int with Unterfallart).
    /// </summary>
    public enum AdditionalFallart
    {
        WertpapierhandelsUnternehmen = 10001,
        Buchhaltung = 10002
    }
}
