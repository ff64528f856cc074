using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;

namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// Entity Framework settings in code (no app.config): the SQL Server provider, and a fixed
    /// manifest token so the model is built without asking the server for its version.
    /// </summary>
    public class ElsterDbConfiguration : DbConfiguration
    {
        public ElsterDbConfiguration()
        {
            SetProviderServices(SqlProviderServices.ProviderInvariantName, SqlProviderServices.Instance);
            SetDefaultConnectionFactory(new SqlConnectionFactory());
            SetManifestTokenResolver(new FesterManifestToken());
        }

        private class FesterManifestToken : IManifestTokenResolver
        {
            public string ResolveManifestToken(DbConnection connection)
            {
                return "2008";
            }
        }
    }
}
