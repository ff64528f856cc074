// Stand-in for the host's list images (blank 16x16 placeholders, created once).
using System.Drawing;

namespace Elrovia.Lists.Resources
{
    public static class Icons
    {
        public static Bitmap Archivieren { get; } = new Bitmap(16, 16);

        public static Bitmap Archivieren_mit_Indexfelder_Bearbeiten { get; } = new Bitmap(16, 16);

        public static Bitmap ArchivierenBasket { get; } = new Bitmap(16, 16);

        public static Bitmap Attachment_32x32 { get; } = new Bitmap(16, 16);

        public static Bitmap ArchivStatusDone { get; } = new Bitmap(16, 16);

        public static Bitmap ArchivStatusInProgress { get; } = new Bitmap(16, 16);
    }
}
