// Stand-in for the ERiC kernel's file option (a row of the Elster settings).
using System;

namespace Elrovia.Elster.MicroKernel.Contract
{
    public class OptionElement
    {
        public string Key { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// True for true, 1 or the text "1"/"true".
        /// </summary>
        public bool ToBool()
        {
            if (Value is bool flag)
            {
                return flag;
            }
            string text = Convert.ToString(Value)?.Trim();
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
