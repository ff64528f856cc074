// Stand-in for the host's master data of a person: client data as the host registered it or as the start options make it, no tax offices.
using System.Collections.Generic;
using Elrovia.Data.Cache.DataObjects;
using Elrovia.Framework.Library.Services;
using Elrovia.Host;

namespace Elrovia.Data.Cache
{
    public class MasterDatas
    {
        public MasterDatas(Database db, int personId, int option, int mitarbeiterId)
        {
            Clients = RegisteredClients.TryGetValue(personId, out ClientCache clients) ? clients : new HostStartOptions { PersonId = personId }.CreateCache().Clients;
        }

        /// <summary>
        /// Client data by person id, registered by the host.
        /// </summary>
        public static Dictionary<int, ClientCache> RegisteredClients { get; } = new Dictionary<int, ClientCache>();

        /// <summary>
        /// The person's client data: as registered, else as the start options make it for this person.
        /// </summary>
        public ClientCache Clients { get; }

        /// <summary>
        /// Empty: the tax-office master data is the host's and is not here.
        /// </summary>
        public TaxOfficeList TaxOffices { get; } = new TaxOfficeList();
    }
}
