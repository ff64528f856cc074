// Stand-in for a PDF library's font and text shape (the library is not here).
namespace TallComponents.PDF.Fonts
{
    public class Font
    {
        private Font(string name)
        {
            Name = name;
        }

        public static Font HelveticaBold { get; } = new Font("Helvetica-Bold");

        public string Name { get; }
    }
}

namespace TallComponents.PDF.Shapes
{
    using TallComponents.PDF.Fonts;

    public class TextShape
    {
        public TextShape(double x, double y, string text, Font font, double fontSize)
        {
            X = x;
            Y = y;
            Text = text;
            Font = font;
            FontSize = fontSize;
        }

        public double X { get; }
        public double Y { get; }
        public string Text { get; }
        public Font Font { get; }
        public double FontSize { get; }
    }
}
