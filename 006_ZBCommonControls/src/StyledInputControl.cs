using System.ComponentModel;
using System.Drawing;

namespace ZBCommonControls
{
    /// <summary>
    /// Base of the input controls painted by the look of their state (ZBTextBox, ComboBox): the
    /// styles the form designer sets, the background texture and the repaint flag.
    /// </summary>
    public class StyledInputControl : ToolTipControl
    {
        protected StyleInputProperty _styleNormal = new StyleInputProperty();
        protected StyleInputProperty _styleFocused = new StyleInputProperty();
        protected StyleInputProperty _styleError = new StyleInputProperty();
        protected StyleInputProperty _styleDisabled = new StyleInputProperty();
        protected Image _backgroundTexture;
        private bool _invalidateStyles;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public StyleInputProperty StyleNormal
        {
            get { return _styleNormal; }
            set { _styleNormal = value; Invalidate(); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public StyleInputProperty StyleFocused
        {
            get { return _styleFocused; }
            set { _styleFocused = value; Invalidate(); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public StyleInputProperty StyleError
        {
            get { return _styleError; }
            set { _styleError = value; Invalidate(); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public StyleInputProperty StyleDisabled
        {
            get { return _styleDisabled; }
            set { _styleDisabled = value; Invalidate(); }
        }

        /// <summary>
        /// Image tiled over the background; null paints the style's colour only.
        /// </summary>
        public Image BackgroundTexture
        {
            get { return _backgroundTexture; }
            set { _backgroundTexture = value; Invalidate(); }
        }

        /// <summary>
        /// Setting it to true repaints the control with its current styles, after their fields
        /// were changed one by one.
        /// </summary>
        public bool InvalidateStyles
        {
            get { return _invalidateStyles; }
            set
            {
                _invalidateStyles = value;
                if (value)
                    Invalidate();
            }
        }

        /// <summary>
        /// Style of the state the control is in: disabled, in error, focused or normal.
        /// </summary>
        protected StyleInputProperty GetCurrentStyle(bool error)
        {
            if (!Enabled)
                return _styleDisabled;
            if (error)
                return _styleError;
            if (Focused)
                return _styleFocused;
            return _styleNormal;
        }
    }
}
