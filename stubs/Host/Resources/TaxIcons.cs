// Stand-in for the host's tax resources (blank placeholder icon).
using System.Drawing;
using Elrovia.Framework.Resources;

namespace Elrovia.Tax.Resources
{
    public static class Icons_Akte
    {
        public static Icon Archiv
        {
            get { return ResourceAccess.GetIcon("Archiv"); }
        }
    }
}
