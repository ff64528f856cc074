namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// How a filing was signed (column ElsterAuftrag.Signaturtyp).
    /// </summary>
    public enum Signaturtypen
    {
        ElsterSoftwarezertifikat = 0
    }
}
