/*
 * A plain settings bag for one visual state of the button: gradient, border, text colour, font and
 * drop-down arrow colour. Button keeps five of these and reads them only while painting, so
 * changing a field has no effect until the button repaints. The attached converter lets the
 * designer expand it into sub-properties. GradientStyle and GradientInfo read and write the same
 * field.
 */
using System.ComponentModel;
using System.Drawing;
using System;

namespace ZBCommonControls
{
    [Serializable]
    [TypeConverter(typeof(StyleButtonConverter))]
    public class StyleButtonProperty
    {
        /// <summary>
        /// Shared by GradientStyle and GradientInfo, so assigning either one replaces the gradient
        /// seen through both.
        /// </summary>
        private GradientInfo _gradient = new GradientInfo();
        private bool _showBorder = true;
        private Color _textColor = Color.Black;
        private Color _borderColor = Color.Black;
        private Color _dropDownColor = Color.Black;
        /// <summary>
        /// Null by default; Button then falls back to its own Font.
        /// </summary>
        private Font _font;
        private int _borderWidth = 1;

        public StyleButtonProperty()
        { }

        [NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), RefreshProperties(RefreshProperties.All)]
        public GradientInfo GradientStyle
        {
            get { return _gradient; }
            set { _gradient = value; }
        }

        /// <summary>
        /// The same gradient object as GradientStyle, under the name the form designer writes.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GradientInfo GradientInfo
        {
            get { return _gradient; }
            set { _gradient = value; }
        }

        /// <summary>
        /// Font of the button text in this state; null uses the button's Font.
        /// </summary>
        [NotifyParentProperty(true), RefreshProperties(RefreshProperties.All)]
        public Font Font
        {
            get { return _font; }
            set { _font = value; }
        }

        /// <summary>
        /// Used as the width of the solid border pen, and only when ShowBorder is true.
        /// </summary>
        [NotifyParentProperty(true), RefreshProperties(RefreshProperties.All)]
        public int BorderWidth
        {
            get { return _borderWidth; }
            set { _borderWidth = value; }
        }

        [NotifyParentProperty(true), RefreshProperties(RefreshProperties.All)]
        public bool ShowBorder
        {
            get { return _showBorder; }
            set { _showBorder = value; }
        }

        [NotifyParentProperty(true), RefreshProperties(RefreshProperties.All)]
        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

        [NotifyParentProperty(true), RefreshProperties(RefreshProperties.All)]
        public Color TextColor
        { 
            get { return _textColor; }
            set { _textColor = value; }
        }       

        [NotifyParentProperty(true), RefreshProperties(RefreshProperties.All)]
        public Color DropDownColor
        {
            // Fill colour of the drop-down arrow, drawn only when the button's DropDownVisible is
            // set.
            get { return _dropDownColor; }
            set { _dropDownColor = value; }
        }
    }

    /// <summary>
    /// Gives the designer an expandable node for each state; converting to string returns an empty
    /// string, so the collapsed row shows no summary text, and every other conversion goes to the
    /// base converter.
    /// </summary>
    internal class StyleButtonConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return string.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
