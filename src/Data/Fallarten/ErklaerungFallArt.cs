using Elrovia.Elster.Versendeliste.Data.DataContract;

namespace Elrovia.Elster.Versendeliste.Data.Fallarten
{
    /// <summary>
    /// Returns and declarations whose sender stands in &lt;Vorsatz&gt; (AbsName, AbsStr, AbsPlz, AbsOrt).
    /// </summary>
    public class ErklaerungFallArt : FallArtBase
    {
        public ErklaerungFallArt(Unterfallart unterfallArt)
            : base(unterfallArt, "Vorsatz", "AbsName", "AbsStr", "AbsPlz", "AbsOrt")
        {
        }
    }
}
