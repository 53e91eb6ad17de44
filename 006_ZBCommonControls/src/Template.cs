using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZBCommonControls
{
    /// <summary>
    /// Base form of the application's windows: the client area is painted with a vertical
    /// gradient from GradientStart at the top to BackColor at the bottom.
    /// </summary>
    public class Template : Form
    {
        private Color _gradientStart = Color.White;

        public Template()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public Color GradientStart
        {
            get { return _gradientStart; }
            set
            {
                _gradientStart = value;
                Invalidate();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Rectangle r = ClientRectangle;
            if (r.Width <= 0 || r.Height <= 0)
                return;
            using (LinearGradientBrush brush = new LinearGradientBrush(r, _gradientStart, BackColor, 90f))
                e.Graphics.FillRectangle(brush, r);
        }
    }
}
