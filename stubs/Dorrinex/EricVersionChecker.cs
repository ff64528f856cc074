// Stand-in for the host program's ERiC version check (the ERiC library is not here).
namespace Dorrinex.Business.Global.EricMtApiWrapper
{
    public static class EricVersionChecker
    {
        /// <summary>True when the installed ERiC meets the minimum version; message receives the user text otherwise.</summary>
        public static bool Valid(ref string message)
        {
            return true;
        }
    }
}
