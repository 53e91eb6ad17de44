using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZBCommonControls.Enums;

namespace ZBCommonControls
{
    /// <summary>
    /// Look of a Group in one state: the gradients of the body and of the header band, the
    /// border's colour and width, the line under the header and the header text's colour.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StyleGroupProperty
    {
        private GradientInfo _body = new GradientInfo();
        private GradientInfo _header = new GradientInfo();
        private Color _borderColor = Color.Black;
        private int _borderWidth = 1;
        private bool _showSeparator = true;
        private Color _textColor = Color.Black;

        [NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GradientInfo Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GradientInfo Header
        {
            get { return _header; }
            set { _header = value; }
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
        /// Draws a line in BorderColor between the header band and the body.
        /// </summary>
        [NotifyParentProperty(true)]
        public bool ShowSeparator
        {
            get { return _showSeparator; }
            set { _showSeparator = value; }
        }

        [NotifyParentProperty(true)]
        public Color TextColor
        {
            get { return _textColor; }
            set { _textColor = value; }
        }
    }

    /// <summary>
    /// Group box of painted controls: a bordered body with a header band of HeaderSize pixels
    /// holding the Icon and the Text (placed by TextAlign). StyleNormal paints it while enabled
    /// and StyleDisabled while disabled.
    /// </summary>
    public class Group : ContainerControl
    {
        private StyleGroupProperty _styleNormal = new StyleGroupProperty();
        private StyleGroupProperty _styleDisabled = new StyleGroupProperty();
        private HeaderPosition _headerPosition = HeaderPosition.Top;
        private int _headerSize = 16;
        private Image _icon;
        private Image _backgroundTexture;
        private bool _invalidateStyles;
        private ContentAlignment _textAlign = ContentAlignment.MiddleLeft;

        public Group()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.ResizeRedraw, true);

            _styleDisabled.TextColor = Color.Gray;
            _styleDisabled.BorderColor = Color.Gray;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public StyleGroupProperty StyleNormal
        {
            get { return _styleNormal; }
            set
            {
                _styleNormal = value;
                Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public StyleGroupProperty StyleDisabled
        {
            get { return _styleDisabled; }
            set
            {
                _styleDisabled = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Side of the header band; the header is drawn along the top.
        /// </summary>
        public HeaderPosition HeaderPosition
        {
            get { return _headerPosition; }
            set
            {
                _headerPosition = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Height of the header band in pixels.
        /// </summary>
        public int HeaderSize
        {
            get { return _headerSize; }
            set
            {
                _headerSize = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Image drawn at the left of the header, before the text.
        /// </summary>
        public Image Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Image tiled over the body; null paints the body's gradient only.
        /// </summary>
        public Image BackgroundTexture
        {
            get { return _backgroundTexture; }
            set
            {
                _backgroundTexture = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Setting it to true repaints the group with its current styles, after their fields were
        /// changed one by one.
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

        public ContentAlignment TextAlign
        {
            get { return _textAlign; }
            set
            {
                _textAlign = value;
                Invalidate();
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            StyleGroupProperty style = Enabled ? _styleNormal : _styleDisabled;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            Rectangle header = new Rectangle(0, 0, Width - 1, _headerSize);
            Rectangle body = new Rectangle(0, _headerSize, Width - 1, Height - 1 - _headerSize);

            using (Brush bodyBrush = DrawingHelper.GetGradientBrush(body, style.Body))
                e.Graphics.FillRectangle(bodyBrush, body);
            if (_backgroundTexture != null)
            {
                using (TextureBrush texture = new TextureBrush(_backgroundTexture))
                    e.Graphics.FillRectangle(texture, body);
            }
            using (Brush headerBrush = DrawingHelper.GetGradientBrush(header, style.Header))
                e.Graphics.FillRectangle(headerBrush, header);

            using (Pen border = new Pen(style.BorderColor, style.BorderWidth))
            {
                e.Graphics.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
                if (style.ShowSeparator)
                    e.Graphics.DrawLine(border, 0, _headerSize, Width - 1, _headerSize);
            }

            int textLeft = 3;
            if (_icon != null)
            {
                e.Graphics.DrawImage(_icon, 3, (_headerSize - _icon.Height) / 2, _icon.Width, _icon.Height);
                textLeft += _icon.Width + 3;
            }
            Rectangle textRect = new Rectangle(textLeft, 0, Width - textLeft - 3, _headerSize);
            using (Brush text = new SolidBrush(style.TextColor))
                e.Graphics.DrawString(Text, Font, text, textRect, DrawingHelper.SetStringFormat(_textAlign));

            base.OnPaint(e);
        }
    }
}
