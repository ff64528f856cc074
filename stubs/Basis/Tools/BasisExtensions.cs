// Stand-in for the host's string and date helpers (the host program is not here).
using System;

namespace Basis.Tools
{
    public static class BasisExtensions
    {
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The text cut to at most maxLength characters; null stays null.
        /// </summary>
        public static string GetSubstring(this string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// True when more than the given number of days lie between start and today.
        /// </summary>
        public static bool IstFristAbgelaufen(this DateTime today, DateTime start, int days)
        {
            return today.Date > start.Date.AddDays(days);
        }
    }
}
