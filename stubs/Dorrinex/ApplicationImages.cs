// Stand-in for the host program's image resources (blank placeholders).
using System.Drawing;

namespace Dorrinex.Resources.Images
{
    public static class ApplicationImages
    {
        public static Bitmap Global_Dokumente_ins_Portal_senden_24 { get; } = new Bitmap(24, 24);
        public static Bitmap Global_Portal_Nachrichten_24 { get; } = new Bitmap(24, 24);
    }
}
