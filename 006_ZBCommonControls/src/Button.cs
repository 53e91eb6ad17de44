/*
 * An owner-drawn push button with rounded corners, a gradient or tiled-texture fill, text, an
 * optional icon and an optional drop-down arrow. Mouse, focus, keyboard and enable events each
 * write the single _state field and invalidate the client area. OnPaint then maps that state to
 * one of five style objects, and PaintStyle draws fill, border, text, icon and arrow in that
 * order, each layer over the one before. A Return or Space press is held in IsPressed and turned
 * into a click on key up. Every click goes through OnClick, which also hands DialogResult to the
 * containing form as part of the IButtonControl implementation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Drawing2D;
// Graphics.X(...) in this file are the shared drawing helpers, not System.Drawing.Graphics.
using Graphics = ZBCommonControls.DrawingHelper;

namespace ZBCommonControls
{
    /// <summary>
    /// 功能:按钮
    /// </summary>
    public class Button : ToolTipControl, IButtonControl
    {
        #region 成员变量定义

        /// <summary>
        /// Per-corner rounding for the fill path and the solid border; the two highlight outlines
        /// in PaintStyle use each value minus one, so the default 3 becomes 2 there.
        /// </summary>
        private Corners _corners = new Corners(3, 3, 3, 3);

        /// <summary>
        /// 常态
        /// </summary>
        private StyleButtonProperty _styleNormal = new StyleButtonProperty();

        /// <summary>
        /// 鼠标覆盖
        /// </summary>
        private StyleButtonProperty _styleOver = new StyleButtonProperty();

        /// <summary>
        /// 点击
        /// </summary>
        private StyleButtonProperty _styleClick = new StyleButtonProperty();

        /// <summary>
        /// 焦点
        /// </summary>
        private StyleButtonProperty _styleFocus = new StyleButtonProperty();

        /// <summary>
        /// 禁止
        /// </summary>
        private StyleButtonProperty _styleDisabled = new StyleButtonProperty();

        /// <summary>
        /// 按钮文字
        /// </summary>
        private string _text = string.Empty;

        /// <summary>
        /// 按钮小图标
        /// </summary>
        private Image _icon = null;

        /// <summary>
        /// 按钮文字排列
        /// </summary>
        private ContentAlignment _textAlign = ContentAlignment.MiddleCenter;

        /// <summary>
        /// 按钮文字显示区域的Padding
        /// </summary>
        private Padding _textPadding = new Padding(1, 1, 1, 1);

        /// <summary>
        /// 图标坐标
        /// </summary>
        private Point _iconLocation = new Point(0, 0);

        /// <summary>
        /// 是否有下拉
        /// </summary>
        private bool _dropDownVisible = false;

        /// <summary>
        /// 下拉箭头位置
        /// </summary>
        private Point _dropDownLocation = new Point(0, 0);

        /// <summary>
        /// 状态
        /// </summary>
        private ControlState _state = ControlState.Normal;

        /// <summary>
        /// 控件是否为选定状态
        /// </summary>
        private bool _selectable = true;

        /// <summary>
        /// 背景纹理
        /// </summary>
        private Image _backgroundTexture = null;

        /// <summary>
        /// Backing field for InvalidateStyles; nothing here resets it, so each later assignment of
        /// true repaints again.
        /// </summary>
        private bool _invalidateStyles = false;

        #endregion

        #region 构造函数

        /// <summary>
        /// Sets the owner-draw control styles and fills in the defaults of the five state styles;
        /// the style objects already exist from the field initialisers, so only their fields are
        /// assigned here.
        /// </summary>
        public Button()
        {
            // Double buffering with all painting in WM_PAINT and UserPaint skips the separate
            // background erase and draws each frame off-screen first, so the frequent state
            // repaints don't flicker.
            this.SetStyle(ControlStyles.DoubleBuffer, true);

            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            this.SetStyle(ControlStyles.UserPaint, true);

            // Must be set before BackColor is made Transparent a few lines below; WinForms rejects
            // a transparent back color without this style.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // Read once, from the field's initial value true; later writes to Selectable change
            // only the field, not this control style.
            this.SetStyle(ControlStyles.Selectable, _selectable);

            // Every shape is sized from Width and Height, so a resize has to repaint the whole
            // control rather than only the newly exposed strip.
            this.ResizeRedraw = true;

            this.BackColor = Color.Transparent;
            this.Cursor = Cursors.Hand;

            //默认
            #region 默认

            _styleNormal.TextColor = Color.Black;
            // Normal is a flat white fill, since both gradient colours are white; Over, Focus and
            // Disabled share the Middle style, and Click alone uses GlassVariant.
            _styleNormal.BorderColor = Color.FromArgb(100, 126, 190);
            _styleNormal.GradientStyle.Color1 = Color.White;
            _styleNormal.GradientStyle.Color2 = Color.White;
            _styleNormal.GradientStyle.Style = GradientStyle.Normal;
            _styleNormal.ShowBorder = true;

            _styleClick.TextColor = Color.Black;
            _styleClick.BorderColor = Color.Black;
            _styleClick.GradientStyle.Color1 = Color.FromArgb(170, 170, 185);
            _styleClick.GradientStyle.Color2 = Color.FromArgb(230, 230, 230);
            _styleClick.GradientStyle.Style = GradientStyle.GlassVariant;
            _styleClick.ShowBorder = true;

            _styleOver.TextColor = Color.Black;
            _styleOver.BorderColor = Color.FromArgb(100, 126, 190);
            _styleOver.GradientStyle.Color1 = Color.FromArgb(240, 240, 240);
            _styleOver.GradientStyle.Color2 = Color.FromArgb(170, 170, 185);
            _styleOver.GradientStyle.Style = GradientStyle.Middle;
            _styleOver.ShowBorder = true;

            _styleDisabled.TextColor = Color.Black;
            _styleDisabled.BorderColor = Color.FromArgb(100, 126, 190);
            _styleDisabled.GradientStyle.Color1 = Color.White;
            _styleDisabled.GradientStyle.Color2 = Color.FromArgb(170, 170, 185);
            _styleDisabled.GradientStyle.Style = GradientStyle.Middle;
            _styleDisabled.ShowBorder = true;

            _styleFocus.TextColor = Color.Black;
            _styleFocus.BorderColor = Color.Black;
            _styleFocus.GradientStyle.Color1 = Color.FromArgb(240, 240, 240);
            _styleFocus.GradientStyle.Color2 = Color.FromArgb(170, 170, 185);
            _styleFocus.GradientStyle.Style = GradientStyle.Middle;
            _styleFocus.ShowBorder = true;

            #endregion
        }
        #endregion

        #region 属性
        #region 样式外观属性

        /// <summary>
        /// 角度样式
        /// </summary>		
        [Category("Appearance"), Bindable(true), RefreshProperties(RefreshProperties.All), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Corners Corners
        {
            get
            {
                // Even reading Corners invalidates the control, so a corner changed on the
                // returned object before the next paint message is drawn on that paint.
                Invalidate(CreateRegion());
                return _corners;
            }
            set
            {
                _corners = value;
                Invalidate(CreateRegion());
            }
        }

        /// <summary>
        /// 正常态
        /// </summary>
        [Category("Appearance"), Bindable(true), RefreshProperties(RefreshProperties.All), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public virtual StyleButtonProperty StyleNormal
        {
            get
            {
                // As in every style getter below, reading invalidates the client area; fields
                // changed on the returned object before the next paint message are drawn with it.
                Invalidate(CreateRegion());
                return _styleNormal;
            }
            set
            {
                _styleNormal = value;
                Invalidate(CreateRegion());
            }
        }

        [Category("Appearance"), Bindable(true), RefreshProperties(RefreshProperties.All), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true)]
        /// <summary>
        /// 鼠标覆盖时
        /// </summary>
        public virtual StyleButtonProperty StyleOver
        {
            get
            {
                Invalidate(CreateRegion());
                return _styleOver;
            }
            set
            {
                _styleOver = value;
                Invalidate(CreateRegion());
            }
        }

        [Category("Appearance"), Bindable(true), RefreshProperties(RefreshProperties.All), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true)]
        /// <summary>
        /// 点击时
        /// </summary>
        public virtual StyleButtonProperty StyleClick
        {
            get
            {
                Invalidate(CreateRegion());
                return _styleClick;
            }
            set
            {
                _styleClick = value;
                Invalidate(CreateRegion());
            }
        }

        [Category("Appearance"), Bindable(true), RefreshProperties(RefreshProperties.All), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true)]
        /// <summary>
        /// 焦点
        /// </summary>
        public virtual StyleButtonProperty StyleFocus
        {
            get
            {
                Invalidate(CreateRegion());
                return _styleFocus;
            }
            set
            {
                _styleFocus = value;
                Invalidate(CreateRegion());
            }
        }

        [Category("Appearance"), Bindable(true), RefreshProperties(RefreshProperties.All), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true)]
        /// <summary>
        /// 禁止
        /// </summary>
        public virtual StyleButtonProperty StyleDisabled
        {
            get
            {
                Invalidate(CreateRegion());
                return _styleDisabled;
            }
            set
            {
                _styleDisabled = value;
                Invalidate(CreateRegion());
            }
        }

        /// <summary>
        /// Image tiled over the button's fill; null paints the gradient only.
        /// </summary>
        [Category("Appearance"), Browsable(true)]
        public Image BackgroundTexture
        {
            get { return _backgroundTexture; }
            set
            {
                _backgroundTexture = value;
                // Tiled over the gradient in PaintStyle, inside the same rounded path.
                Invalidate(CreateRegion());
            }
        }

        /// <summary>
        /// Setting it to true repaints the button with its current styles, after their fields were
        /// changed one by one.
        /// </summary>
        [Category("Appearance"), Browsable(true)]
        public bool InvalidateStyles
        {
            get { return _invalidateStyles; }
            set
            {
                _invalidateStyles = value;
                // Only true schedules a repaint; setting false merely stores the value.
                if (value)
                    Invalidate(CreateRegion());
            }
        }
        #endregion
        #region 按钮属性

        /// <summary>
        /// 按钮上显示的文字
        /// </summary>
        public override string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Kept in a private field instead of base.Text, and this field is what PaintStyle
                // draws.
                _text = value;
                Invalidate(CreateRegion());
            }
        }

        /// <summary>
        /// 按钮文本的位置
        /// </summary>
        [Category("Appearance"), Browsable(true)]
        public ContentAlignment TextAlign
        {
            get
            {
                return _textAlign;
            }
            set
            {
                _textAlign = value;
                Invalidate(CreateRegion());
            }
        }

        /// <summary>
        /// 按钮文本区域
        /// </summary>
        [Category("Appearance"), Browsable(true), Localizable(true)]
        public Padding TextPadding
        {
            get
            {
                return _textPadding;
            }
            set
            {
                // Left and Top move the text box, while Right and Bottom only shrink its width and
                // height from Width-1 and Height-1; PaintStyle shows a worked example.
                _textPadding = value;
                Invalidate(CreateRegion());
            }
        }

        /// <summary>
        /// 按钮上的图标
        /// </summary>
        [Category("Appearance"), Browsable(true)]
        public Image Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
                Invalidate(CreateRegion());
            }
        }

        /// <summary>
        /// 按钮上图标的显示位置
        /// </summary>
        [Category("Appearance"), Browsable(true), Localizable(true)]
        public Point IconLocation
        {
            get
            {
                return _iconLocation;
            }
            set
            {
                // Top-left corner of the icon in control pixels; it ignores TextAlign and
                // TextPadding, so icon and text are placed independently.
                _iconLocation = value;
                Invalidate(CreateRegion());
            }
        }

        /// <summary>
        /// 下拉箭头显示
        /// </summary>
        [Category("Appearance"), Browsable(true)]
        public bool DropDownVisible
        {
            get
            {
                return _dropDownVisible;
            }
            set
            {
                _dropDownVisible = value;
                Invalidate(CreateRegion());
            }
        }

        /// <summary>
        /// 下拉箭头坐标
        /// </summary>
        [Category("Appearance"), Browsable(true)]
        public Point DropDownLocation
        {
            get
            {
                return _dropDownLocation;
            }
            set
            {
                // The point handed to the drop-down arrow helper while DropDownVisible is true.
                _dropDownLocation = value;
                Invalidate(CreateRegion());
            }
        }
        #endregion

        #region 额外属性(设计器)

        /// <summary>
        /// 焦点时是否为选中状态
        /// </summary>
        [Category("Appearance"), Bindable(true), RefreshProperties(RefreshProperties.All), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public bool Selectable
        {
            get { return _selectable; }
            set { _selectable = value; }
        }

        /// <summary>
        /// Hidden from the designer and not serialized; the constructor sets it to Transparent.
        /// </summary>
        [Bindable(false), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Localizable(false)]
        public override Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        [Bindable(false), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Localizable(false)]
        public override Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set { base.BackgroundImage = value; }
        }

        [Bindable(false), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Localizable(false)]
        public override RightToLeft RightToLeft
        {
            get { return base.RightToLeft; }
            set { base.RightToLeft = value; }
        }

        [Bindable(false), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Localizable(false)]
        public override ContextMenu ContextMenu
        {
            get { return base.ContextMenu; }
            set { base.ContextMenu = value; }
        }

        [Bindable(false), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Localizable(false)]
        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = value; }
        }
        #endregion
        #endregion

        #region 事件

        protected override void OnPaint(PaintEventArgs e)
        {
            // Antialiasing smooths the rounded outlines; these settings hold for everything
            // PaintStyle draws afterwards.
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            e.Graphics.TextContrast = 0;

            // Focus is folded into the state only from Normal, so Over and Click keep their own
            // look on a focused button.
            if (Focused && _state == ControlState.Normal)
            {
                _state = ControlState.Focused;
            }

            // Disabled overrides every other state, and the field keeps it until OnEnabledChanged
            // resets it to Normal on re-enable.
            if (!Enabled)
            {
                _state = ControlState.Disabled;
            }

            switch (_state)
            {
                case ControlState.Normal:
                    PaintStyle(e, _styleNormal);
                    break;
                case ControlState.Over:
                    PaintStyle(e, _styleOver);
                    break;
                case ControlState.Disabled:
                    PaintStyle(e, _styleDisabled);
                    break;
                case ControlState.Focused:
                    // Inside a Toolbar a focused button is painted Normal, and the field itself is
                    // reset to Normal, so the focus style never shows there.
                    if (this.Parent is Toolbar)
                    {
                        _state = ControlState.Normal;
                        PaintStyle(e, _styleNormal);
                    }
                    else
                    {
                        PaintStyle(e, _styleFocus);
                    }
                    break;
                case ControlState.Click:
                    PaintStyle(e, _styleClick);
                    break;
            }
        }

        /// <summary>
        /// Draws one state's look in layers: the gradient fill, then the optional texture on the
        /// same path, then the optional outer highlight, inner highlight and solid border, then
        /// text, icon and arrow. Each layer paints over the ones before it.
        /// </summary>
        private void PaintStyle(PaintEventArgs e, StyleButtonProperty style)
        {
            // The fill sits one pixel inside the control: for an 80x24 button it runs from 1 to 78
            // across (width 77) and from 1 to 22 down (height 21).
            Rectangle fillRect = new Rectangle(1, 1, Width - 3, Height - 3);
            GraphicsPath fillPath = Graphics.GetRoundedRectanglePath(fillRect, _corners);
            e.Graphics.FillPath(Graphics.GetGradientBrush(fillRect, style.GradientStyle), fillPath);
            // The texture tiles from the control's origin and covers the gradient wherever the
            // image is opaque.
            if (_backgroundTexture != null)
            {
                using (TextureBrush texture = new TextureBrush(_backgroundTexture))
                    e.Graphics.FillPath(texture, fillPath);
            }

            // The pen is created before the ShowBorder check and disposed at the end in both
            // cases; its width comes from the style's BorderWidth.
            Pen borderPen = new Pen(style.BorderColor, style.BorderWidth);
            if (style.ShowBorder)
            {
                // Both highlight outlines use radii one smaller than the fill's, for example 3
                // becomes 2.
                Corners corners = new Corners(_corners.TopLeft - 1, _corners.TopRight - 1, _corners.BottomLeft - 1, _corners.BottomRight - 1);
                Rectangle rect1 = new Rectangle(0, 0, Width - 1, Height - 1);
                GraphicsPath range1 = Graphics.GetRoundedRectanglePath(rect1, corners);
                // The outer highlight, one pixel outside the fill, is white whose alpha grows from
                // 20 at the top to 60 at the bottom, because angle 90 runs the gradient downward.
                Pen pen1 = new Pen(new LinearGradientBrush(rect1, Color.FromArgb(20, 255, 255, 255), Color.FromArgb(60, 255, 255, 255), 90f));
                e.Graphics.DrawPath(pen1, range1);

                // The inner highlight, one pixel inside the fill, is white at alpha 80; for an
                // 80x24 button it spans x 2 to 77 and y 2 to 21.
                Rectangle rect2 = new Rectangle(2, 2, Width - 5, Height - 5);
                GraphicsPath range2 = Graphics.GetRoundedRectanglePath(rect2, corners);
                Pen pen2 = new Pen(Color.FromArgb(80, 255, 255, 255));
                e.Graphics.DrawPath(pen2, range2);

                // Drawn last, so the solid border lies on the fill's own outline, between and over
                // the two highlights.
                e.Graphics.DrawPath(borderPen, fillPath);

                range1.Dispose();
                pen1.Dispose();
                range2.Dispose();
                pen2.Dispose();
            }

            // With padding 1 on every side and Width 80, the box starts at x 1 and is 80-1-1 = 78
            // wide, so it ends at x 79; the left padding does not reduce the width.
            Rectangle buttonTextRect = new Rectangle(_textPadding.Left, _textPadding.Top, Width - 1 - _textPadding.Right, Height - 1 - _textPadding.Bottom);
            // The style's Font is used when set, otherwise the control's Font; the helper builds
            // the string layout inside that box from TextAlign.
            e.Graphics.DrawString(_text, style.Font ?? Font, new SolidBrush(style.TextColor), buttonTextRect, Graphics.SetStringFormat(_textAlign));

            // The icon is drawn after the text, so it covers the text wherever the two overlap.
            if (_icon != null)
            {
                if (!Enabled)
                {
                    //将图像设置为灰离
                    float[][] ptsArray ={ 
                           new float[] {.299f, .299f, .299f, 0, 0},     
                           new float[] {.587f, .587f, .587f, 0, 0},     
                           new float[] {.114f, .114f, .114f, 0, 0},     
                           new float[] { 0, 0, 0, 1, 0,},     
                           new float[] { 0, 0, 0, 0, 1}};

                    // Each row is an input channel, so every output R, G and B becomes .299r +
                    // .587g + .114b while alpha passes through. The weights sum to 1, so white
                    // stays white, and pure red (255,0,0) becomes grey 76.
                    System.Drawing.Imaging.ColorMatrix clrMatrix = new System.Drawing.Imaging.ColorMatrix(ptsArray);
                    System.Drawing.Imaging.ImageAttributes imgAttributes = new System.Drawing.Imaging.ImageAttributes();
                    Rectangle TmpRect = new Rectangle(_iconLocation.X, _iconLocation.Y, _icon.Width, _icon.Height);
                    imgAttributes.SetColorMatrix(clrMatrix);
                    // Source and target rectangles are both the image's own size, so the grey icon
                    // is unscaled, just like the enabled one.
                    e.Graphics.DrawImage(_icon, TmpRect, 0, 0, _icon.Width, _icon.Height, GraphicsUnit.Pixel, imgAttributes);
                }
                else
                {
                    Image icon = _icon;
                    // Drawn at its own pixel size at IconLocation, with no scaling to fit the
                    // button.
                    e.Graphics.DrawImageUnscaled(icon, _iconLocation.X, _iconLocation.Y);
                }
            }

            if (_dropDownVisible)
            {
                // The arrow's shape comes from the helper at DropDownLocation, in the style's
                // DropDownColor, painted over text and icon.
                e.Graphics.FillPath(new SolidBrush(style.DropDownColor), Graphics.GetDropDown(_dropDownLocation));
            }

            fillPath.Dispose();
            borderPen.Dispose();
        }

        /// <summary>
        /// 生成区域放回
        /// </summary>
        /// <returns></returns>
        private Rectangle CreateRegion()
        {
            // The client area, which .NET repaints for a null Region: Mono's Invalidate(Region)
            // does not take null, and creates the handle of a control not yet on a form.
            return this.ClientRectangle;
        }

        /// <summary>
        /// Any state, even Click, becomes Over on entry; OnPaint still forces Disabled while the
        /// control is disabled.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            _state = ControlState.Over;
            Invalidate(CreateRegion());
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // While the button holds focus, leaving falls back to Focused rather than Normal.
            if (!Focused)
            {
                _state = ControlState.Normal;
            }
            else
            {
                _state = ControlState.Focused;
            }
            Invalidate(CreateRegion());
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Focus() can raise OnEnter, which sets Focused; Click is assigned after that, so the
            // pressed look is what gets painted.
            if (CanFocus)
            {
                Focus();
            }
            _state = ControlState.Click;
            Invalidate(CreateRegion());
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // On a normal release the pointer is still over the button, so an unfocused button
            // returns to Over and a focused one to Focused.
            if (!Focused)
            {
                _state = ControlState.Over;
            }
            else
            {
                _state = ControlState.Focused;
            }

            Invalidate(CreateRegion());
            base.OnMouseUp(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            // Disabling needs no state change here, because OnPaint maps !Enabled to Disabled.
            // Re-enabling must reset the field, or Disabled would stay stored and keep being
            // painted.
            if (Enabled)
            {
                _state = ControlState.Normal;
            }
            Invalidate(CreateRegion());
            base.OnEnabledChanged(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            // Entry by Tab or by click shows the focus style until a mouse or key event replaces
            // it.
            _state = ControlState.Focused;
            Invalidate(CreateRegion());
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            _state = ControlState.Normal;
            // Clearing IsPressed means a Return or Space released after focus has moved away
            // raises no click.
            IsPressed = false;
            // The repaint and base.OnLeave, which raises Leave, run only while the button is on a
            // form.
            if (FindForm() != null)
            {
                Invalidate(CreateRegion());
                base.OnLeave(e);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Return and Space only arm the click, which fires on key up. Neither they nor Escape
            // reach base.OnKeyDown, so no KeyDown event is raised for those keys.
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
            {
                IsPressed = true;
                _state = ControlState.Click;
                Invalidate(CreateRegion());
            }
            else if (e.KeyCode == Keys.Escape)
            {
                // Escape closes the containing form; off a form, as in a drop-down, it does nothing.
                FindForm()?.Close();
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
        }

        protected override void OnClick(EventArgs e)
        {
            Form form = FindForm();
            // DialogResult.None leaves the form's own value untouched. Any other value is set
            // before Click handlers run, and on a modal form that closes it once the click
            // returns.
            if (form != null && m_dialogResult != DialogResult.None)
                form.DialogResult = m_dialogResult;
            base.OnClick(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Fires only for a press armed in OnKeyDown; any other key up just passes through to
            // the base handler.
            if (IsPressed)
            {
                // The click runs before the state goes back to Focused, so DialogResult is set and
                // Click is raised first.
                OnClick(new EventArgs());
                _state = ControlState.Focused;
                IsPressed = false;
                Invalidate(CreateRegion());
            }
            base.OnKeyUp(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Every key except Tab and Shift+Tab counts as input. Return, Space, Escape and the
            // arrows therefore reach OnKeyDown here instead of being taken by the form's
            // dialog-key handling, such as AcceptButton or CancelButton, while Tab still moves
            // focus.
            return (keyData != Keys.Tab && keyData != (Keys.Shift | Keys.Tab));
        }

        #endregion

        #region 实现IButtonControl接口

        /// <summary>
        /// Set when Return or Space goes down, consumed by the matching key up, and cleared when
        /// focus leaves.
        /// </summary>
        bool IsPressed = false;//判断按钮是否按下
        private bool m_isDefault;
        /// <summary>
        /// Defaults to None, which OnClick treats as leaving the form's DialogResult alone.
        /// </summary>
        private DialogResult m_dialogResult; //按钮点击后返回的值
        /// <summary>
        /// Given to the containing form on click, unless it is None.
        /// </summary>
        public DialogResult DialogResult
        {
            get
            {
                return this.m_dialogResult;
            }
            set
            {
                this.m_dialogResult = value;
            }
        }

        /// <summary>
        /// The form calls this when the button becomes, or stops being, its default button; only
        /// the flag is stored.
        /// </summary>
        public void NotifyDefault(bool value)
        {
            this.m_isDefault = value;
        }
        public void PerformClick()
        {
            // Goes straight to OnClick, so it sets DialogResult and raises Click without showing
            // the pressed state or repainting.
            this.OnClick(new EventArgs());
        }
        #endregion
    }
}
