// Stand-in helper: on/off switches of the outside programs, read from environment variables.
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
}
