/*
 * Lists the filing periods, each with a German display name in its Description: 0 for none, 1 to
 * 12 for months, 13 for the year, 41 to 44 for quarters and 51 to 54 for two-month periods.
 */
using System.ComponentModel;

namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// Period of a filing (column ElsterAuftrag.Zeitraum). Months are 1 to 12, the value being the
    /// month number; all other periods lie outside 1 to 12.
    /// </summary>
    public enum SequenceTypes
    {
        [Description("Ohne Zeitraum")]
        NullJahr = 0,

        [Description("Januar")]
        Januar = 1,

        [Description("Februar")]
        Februar = 2,

        [Description("März")]
        März = 3,

        [Description("April")]
        April = 4,

        [Description("Mai")]
        Mai = 5,

        [Description("Juni")]
        Juni = 6,

        [Description("Juli")]
        Juli = 7,

        [Description("August")]
        August = 8,

        [Description("September")]
        September = 9,

        [Description("Oktober")]
        Oktober = 10,

        [Description("November")]
        November = 11,

        [Description("Dezember")]
        Dezember = 12,

        /// <summary>
        /// 13 follows December, so a test for 1 to 12 treats the whole year as not a month.
        /// </summary>
        [Description("Jahr")]
        Jahr = 13,

        /// <summary>
        /// Quarters take 40 plus their number, so the third quarter is 43.
        /// </summary>
        [Description("1. Quartal")]
        ERster_Qu = 41,

        [Description("2. Quartal")]
        ZWeiter_Qu = 42,

        [Description("3. Quartal")]
        DRitter_Qu = 43,

        [Description("4. Quartal")]
        FVierter_Qu = 44,

        /// <summary>
        /// Two-month periods take 50 plus their place in the year: July/August is the third pair,
        /// so it is 53.
        /// </summary>
        [Description("Januar/Februar")]
        QQuartalJanuarFebruarMärz = 51,

        [Description("April/Mai")]
        QQuartalAprilMai = 52,

        [Description("Juli/August")]
        QQuartalJuliAugust = 53,

        [Description("Oktober/November")]
        QQuartalOktoberNovember = 54
    }
}
