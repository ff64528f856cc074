// Stand-in for the host's database service and user rights service.
using Basis.Windows.Forms.Browser;

namespace Elrovia.Framework.Library.Services
{
    public class Database
    {
        /// <summary>
        /// Stored grid layouts are not kept by this stand-in: each list gets a fresh view handler.
        /// </summary>
        public ViewHandlerBase GenerateViewStore(int mitId, string listName)
        {
            return new ViewHandlerBase();
        }
    }

    public interface IUserRightsManagement
    {
        bool HatEinzelrecht(int personId, bool istKanzlei, int recht);
    }
}
