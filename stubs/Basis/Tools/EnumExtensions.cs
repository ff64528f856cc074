// Stand-in for the host's enum description helpers (the host program is not here).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Basis.Tools.EnumExtension
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The members with a [Description], in declaration order, each underlying value once, mapped to their text.
        /// </summary>
        public static Dictionary<T, string> GetDescriptionMembers<T>() where T : struct, Enum
        {
            var result = new Dictionary<T, string>();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = field.GetCustomAttribute<DescriptionAttribute>();
                var value = (T)field.GetValue(null);
                if (attribute != null && !result.ContainsKey(value))
                {
                    result.Add(value, attribute.Description);
                }
            }
            return result;
        }

        /// <summary>
        /// The [Description] text of a member with this value (aliases share it), else its name.
        /// </summary>
        public static string Description(this Enum value)
        {
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = field.GetCustomAttribute<DescriptionAttribute>();
                if (attribute != null && value.Equals(field.GetValue(null)))
                {
                    return attribute.Description;
                }
            }
            return value.ToString();
        }
    }
}
