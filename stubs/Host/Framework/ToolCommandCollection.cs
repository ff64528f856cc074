// Stand-in for the host's UI extension site that shows command holders in a tool strip item collection (e.g. a context menu).
using System.Windows.Forms;

namespace Elrovia.Framework.Library.Commands
{
    public class ToolCommandCollection
    {
        private readonly ToolStripItemCollection _Items;
        private readonly OwnerTypes _OwnerType;

        public ToolCommandCollection(ToolStripItemCollection items, OwnerTypes ownerType)
        {
            _Items = items;
            _OwnerType = ownerType;
        }

        public enum OwnerTypes
        {
            ContextMenu
        }
    }
}
