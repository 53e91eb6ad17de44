using System.Drawing;

namespace ZBCommonControls
{
    /// <summary>
    /// Two colours, a GradientStyle and an angle in degrees (90 is top to bottom) for
    /// DrawingHelper.GetGradientBrush.
    /// </summary>
    public class GradientInfo
    {
        private Color _color1 = Color.White;
        private Color _color2 = Color.White;
        private GradientStyle _style = GradientStyle.None;
        private int _angle = 90;

        public Color Color1
        {
            get { return _color1; }
            set { _color1 = value; }
        }

        public Color Color2
        {
            get { return _color2; }
            set { _color2 = value; }
        }

        public GradientStyle Style
        {
            get { return _style; }
            set { _style = value; }
        }

        public int Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }
    }
}
