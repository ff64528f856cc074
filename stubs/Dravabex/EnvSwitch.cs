// Stand-in helpers: on/off switches of the outside programs from environment variables, and unique folder names.
using System;

namespace DRAVABEX
{
    internal static class EnvSwitch
    {
        /// <summary>True when the variable is "1" or "true"; the fallback when unset.</summary>
        internal static bool Get(string name, bool fallback = false)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    internal static class UniqueFolder
    {
        /// <summary>A new folder name: yyyyMMdd-HHmmss- and 8 characters of a GUID.</summary>
        internal static string Name()
        {
            return DateTime.Now.ToString("yyyyMMdd-HHmmss-") + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
