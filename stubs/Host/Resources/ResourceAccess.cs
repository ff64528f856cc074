// Stand-in for the host framework's resources: captions are the keys, icons are blank placeholders.
using System.Collections.Generic;
using System.Drawing;

namespace Elrovia.Framework.Resources
{
    public static class ResourceAccess
    {
        private static readonly Dictionary<string, Icon> _Icons = new Dictionary<string, Icon>();

        /// <summary>
        /// The caption of a key: the key itself.
        /// </summary>
        public static string GetText(string key)
        {
            return key;
        }

        /// <summary>
        /// A blank 16x16 icon per key, created once.
        /// </summary>
        public static Icon GetIcon(string key)
        {
            lock (_Icons)
            {
                if (!_Icons.TryGetValue(key, out Icon icon))
                {
                    _Icons.Add(key, icon = Icon.FromHandle(new Bitmap(16, 16).GetHicon()));
                }
                return icon;
            }
        }
    }

    public static class Icons_Akte
    {
        public static Icon Preview
        {
            get { return ResourceAccess.GetIcon("Preview"); }
        }
    }
}
