namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// Origin of the tax liability data (column ElsterAuftrag.TypSteuerpflicht).
    /// </summary>
    public enum TypSteuerpflicht
    {
        DatenAusExternemService = 0
    }
}
