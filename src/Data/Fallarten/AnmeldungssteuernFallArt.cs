using System.Globalization;
using System.Linq;
using Elrovia.Elster.Versendeliste.Data.DataContract;

namespace Elrovia.Elster.Versendeliste.Data.Fallarten
{
    /// <summary>
    /// Tax returns of the Anmeldungssteuern kind (e.g. turnover tax pre-registration); the sender
    /// stands in &lt;DatenLieferant&gt; (Name, Strasse, PLZ, Ort).
    /// </summary>
    public class AnmeldungssteuernFallArt : FallArtBase
    {
        /// <summary>
        /// Taxable turnover at 19 %, at 7 % and at other rates.
        /// </summary>
        private static readonly string[] Umsatzkennzahlen = { "Kz81", "Kz86", "Kz35" };

        public AnmeldungssteuernFallArt(Unterfallart unterfallArt)
            : base(unterfallArt, "DatenLieferant", "Name", "Strasse", "PLZ", "Ort")
        {
        }

        /// <summary>
        /// Commercial use is shown when the return declares taxable turnover other than zero.
        /// </summary>
        public override bool IstGewerblicheNutzung(string elsterXml)
        {
            return base.IstGewerblicheNutzung(elsterXml)
                || Umsatzkennzahlen.Any(kz => Elemente(elsterXml, kz).Any(e => IstUngleichNull(e.Value)));
        }

        private static bool IstUngleichNull(string text)
        {
            decimal betrag;
            return decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out betrag)
                && betrag != 0;
        }
    }
}
