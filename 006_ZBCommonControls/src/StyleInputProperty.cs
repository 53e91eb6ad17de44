using System.ComponentModel;
using System.Drawing;

namespace ZBCommonControls
{
    /// <summary>
    /// Look of a ZBTextBox or ComboBox in one state (normal, focused, error or disabled): the
    /// background colour and its GradientStyle, the frame's colour and width, and the text's font
    /// and colour.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StyleInputProperty
    {
        private Color _backColor = Color.White;
        private Color _borderColor = Color.Black;
        private int _borderWidth = 1;
        private Font _font;
        private GradientStyle _gradientStyle = GradientStyle.None;
        private Color _textColor = Color.Black;

        [NotifyParentProperty(true)]
        public Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        [NotifyParentProperty(true)]
        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

        [NotifyParentProperty(true)]
        public int BorderWidth
        {
            get { return _borderWidth; }
            set { _borderWidth = value; }
        }

        /// <summary>
        /// Font of the text in this state; null uses the control's Font.
        /// </summary>
        [NotifyParentProperty(true)]
        public Font Font
        {
            get { return _font; }
            set { _font = value; }
        }

        [NotifyParentProperty(true)]
        public GradientStyle GradientStyle
        {
            get { return _gradientStyle; }
            set { _gradientStyle = value; }
        }

        [NotifyParentProperty(true)]
        public Color TextColor
        {
            get { return _textColor; }
            set { _textColor = value; }
        }
    }
}
