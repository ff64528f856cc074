// Stand-in for the host's caption bar control (the host program is not here): its Text followed by a line.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Basis.Windows.Forms
{
    public class SeparationBar : Control
    {
        public SeparationBar()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Selectable, false);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Size size = TextRenderer.MeasureText(e.Graphics, Text, Font);
            TextRenderer.DrawText(e.Graphics, Text, Font, new Point(0, (Height - size.Height) / 2), ForeColor);
            int y = Height / 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, size.Width + 2, y, Width, y);
        }
    }
}
