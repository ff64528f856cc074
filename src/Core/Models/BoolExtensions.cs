/*
 * One extension method, called as flag.ToYesNoString(), that turns a bool into German yes/no text.
 */
namespace Elrovia.Elster.Versendeliste.Core.Models
{
    public static class BoolExtensions
    {
        /// <summary>
        /// "ja" or "nein".
        /// </summary>
        public static string ToYesNoString(this bool value)
        {
            return value ? "ja" : "nein";
        }
    }
}
