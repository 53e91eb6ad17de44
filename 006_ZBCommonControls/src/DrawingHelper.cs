using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZBCommonControls
{
    /// <summary>
    /// Shapes and brushes shared by the painted controls. Button.cs and ZBToolbar.cs call these as
    /// Graphics.X(...) through a using alias in those two files; every other file keeps Graphics as
    /// System.Drawing's type.
    /// </summary>
    internal static class DrawingHelper
    {
        /// <summary>
        /// Outline of the rectangle with each corner rounded by its radius in Corners; a radius of
        /// 0 or less leaves that corner square.
        /// </summary>
        public static GraphicsPath GetRoundedRectanglePath(Rectangle rect, Corners corners)
        {
            GraphicsPath path = new GraphicsPath();
            AddCorner(path, rect.Left, rect.Top, corners.TopLeft, 0, 0, 180);
            AddCorner(path, rect.Right, rect.Top, corners.TopRight, -1, 0, 270);
            AddCorner(path, rect.Right, rect.Bottom, corners.BottomRight, -1, -1, 0);
            AddCorner(path, rect.Left, rect.Bottom, corners.BottomLeft, 0, -1, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Adds the arc of one corner; dx and dy (0 or -1) move the arc's square inside the
        /// rectangle from the corner point (x, y).
        /// </summary>
        private static void AddCorner(GraphicsPath path, int x, int y, int radius, int dx, int dy, float startAngle)
        {
            if (radius <= 0)
            {
                path.AddLine(x, y, x, y);
                return;
            }
            int diameter = radius * 2;
            path.AddArc(x + dx * diameter, y + dy * diameter, diameter, diameter, startAngle, 90);
        }

        /// <summary>
        /// Brush for a background of one colour painted with the given style.
        /// </summary>
        public static Brush GetGradientBrush(Rectangle rect, Color color, GradientStyle style)
        {
            GradientInfo info = new GradientInfo();
            info.Color1 = color;
            info.Color2 = color;
            info.Style = style;
            return GetGradientBrush(rect, info);
        }

        /// <summary>
        /// Brush that fills rect as the GradientInfo describes (see GradientStyle).
        /// </summary>
        public static Brush GetGradientBrush(Rectangle rect, GradientInfo info)
        {
            Color c1 = info.Color1;
            Color c2 = info.Color2;
            if (info.Style == GradientStyle.None || rect.Width <= 0 || rect.Height <= 0)
                return new SolidBrush(c1);

            float angle = info.Angle;
            Color[] colors;
            float[] positions;
            switch (info.Style)
            {
                case GradientStyle.Middle:
                    colors = new Color[] { c1, c2, c1 };
                    positions = new float[] { 0f, 0.5f, 1f };
                    break;
                case GradientStyle.VerticalCenter:
                    angle = 90;
                    colors = new Color[] { c1, c2, c1 };
                    positions = new float[] { 0f, 0.5f, 1f };
                    break;
                case GradientStyle.GlassVariant:
                    colors = new Color[] { c1, Mix(c1, c2), c2, c1 };
                    positions = new float[] { 0f, 0.5f, 0.501f, 1f };
                    break;
                case GradientStyle.TopShine:
                    angle = 90;
                    colors = new Color[] { Mix(c1, Color.White), c1, c2, c2 };
                    positions = new float[] { 0f, 0.5f, 0.501f, 1f };
                    break;
                case GradientStyle.RightShine:
                    angle = 0;
                    colors = new Color[] { c2, c2, c1, Mix(c1, Color.White) };
                    positions = new float[] { 0f, 0.5f, 0.501f, 1f };
                    break;
                case GradientStyle.Vertical:
                    angle = 90;
                    colors = new Color[] { c1, c2 };
                    positions = new float[] { 0f, 1f };
                    break;
                default:
                    colors = new Color[] { c1, c2 };
                    positions = new float[] { 0f, 1f };
                    break;
            }

            LinearGradientBrush brush = new LinearGradientBrush(rect, c1, c2, angle);
            ColorBlend blend = new ColorBlend(colors.Length);
            blend.Colors = colors;
            blend.Positions = positions;
            brush.InterpolationColors = blend;
            // Flipping the tiles keeps the first row/column from taking the far colour.
            brush.WrapMode = WrapMode.TileFlipXY;
            return brush;
        }

        private static Color Mix(Color a, Color b)
        {
            return Color.FromArgb((a.A + b.A) / 2, (a.R + b.R) / 2, (a.G + b.G) / 2, (a.B + b.B) / 2);
        }

        /// <summary>
        /// StringFormat placing text in its rectangle as the ContentAlignment says.
        /// </summary>
        public static StringFormat SetStringFormat(ContentAlignment alignment)
        {
            int a = (int)alignment;
            StringFormat format = new StringFormat();
            // ContentAlignment flags: 0x111 Left, 0x222 Center, 0x444 Right; 0x7 Top, 0x70 Middle,
            // 0x700 Bottom.
            format.Alignment = (a & 0x444) != 0 ? StringAlignment.Far : (a & 0x222) != 0 ? StringAlignment.Center : StringAlignment.Near;
            format.LineAlignment = (a & 0x700) != 0 ? StringAlignment.Far : (a & 0x70) != 0 ? StringAlignment.Center : StringAlignment.Near;
            return format;
        }

        /// <summary>
        /// Small down arrow, 7 px wide and 4 px high, with its top left corner at location.
        /// </summary>
        public static GraphicsPath GetDropDown(Point location)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddPolygon(new Point[] {
                new Point(location.X, location.Y),
                new Point(location.X + 7, location.Y),
                new Point(location.X + 3, location.Y + 4) });
            return path;
        }
    }
}
