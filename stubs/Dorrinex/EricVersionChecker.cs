// Stand-in for the host program's ERiC version check (the ERiC library is not here).
namespace Dorrinex.Business.Global.EricMtApiWrapper
{
    public static class EricVersionChecker
    {
        /// <summary>The ERiC stand-in (stubs/Eric) is always the current version, so the minimum is met.</summary>
        public static bool Valid(ref string message)
        {
            return true;
        }
    }
}
