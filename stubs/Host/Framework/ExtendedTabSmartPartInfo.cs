// Stand-in for the host's smart part information of a tab workspace.
using Microsoft.Practices.CompositeUI.SmartParts;

namespace Elrovia.Framework.Library.Workspaces
{
    public class ExtendedTabSmartPartInfo : SmartPartInfo
    {
    }
}
