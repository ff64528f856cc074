namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// Transmission route of a filing.
    /// </summary>
    public enum Versandweg
    {
        Datenträgerübertragung = 0
    }
}
