// Stand-in for the host program's string extensions (the host program is not here).
namespace DRAVABEX.Extensions
{
    public static class DravabexStringExtensions
    {
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}
