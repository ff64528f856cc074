// Stand-in for the host's list images (blank 16x16 placeholders, one per name, created once).
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Elrovia.Lists.Resources
{
    public static class Icons
    {
        private static readonly Dictionary<string, Bitmap> _Images = new Dictionary<string, Bitmap>();

        public static Bitmap Archivieren => Get();

        public static Bitmap Archivieren_mit_Indexfelder_Bearbeiten => Get();

        public static Bitmap ArchivierenBasket => Get();

        public static Bitmap Attachment_32x32 => Get();

        public static Bitmap ArchivStatusDone => Get();

        public static Bitmap ArchivStatusInProgress => Get();

        private static Bitmap Get([CallerMemberName] string name = null)
        {
            lock (_Images)
            {
                if (!_Images.TryGetValue(name, out Bitmap image))
                {
                    _Images.Add(name, image = new Bitmap(16, 16));
                }
                return image;
            }
        }
    }
}
