// Stand-in for the host's tax office master data.
using System.Collections.Generic;

namespace Elrovia.Data.Cache.DataObjects
{
    public class TaxOffice
    {
        public int Number { get; set; }

        public string Name { get; set; }
    }

    public class TaxOfficeList : List<TaxOffice>
    {
        /// <summary>
        /// The tax office with this number, or null.
        /// </summary>
        public TaxOffice FindbyNumber(int number)
        {
            return Find(t => t.Number == number);
        }
    }
}
