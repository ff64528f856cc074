// Stand-in for the host's master data of a person: client data from what the host registered, no tax offices.
using System.Collections.Generic;
using Elrovia.Data.Cache.DataObjects;
using Elrovia.Framework.Library.Services;

namespace Elrovia.Data.Cache
{
    public class MasterDatas
    {
        public MasterDatas(Database db, int personId, int option, int mitarbeiterId)
        {
            Clients = RegisteredClients.TryGetValue(personId, out ClientCache clients) ? clients : null;
        }

        /// <summary>
        /// Client data by person id, registered by the host.
        /// </summary>
        public static Dictionary<int, ClientCache> RegisteredClients { get; } = new Dictionary<int, ClientCache>();

        /// <summary>
        /// The person's client data, or null when none is registered.
        /// </summary>
        public ClientCache Clients { get; }

        /// <summary>
        /// Empty: the tax-office master data is the host's and is not here.
        /// </summary>
        public TaxOfficeList TaxOffices { get; } = new TaxOfficeList();
    }
}
