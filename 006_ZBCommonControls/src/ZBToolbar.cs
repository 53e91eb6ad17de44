/*
 * Provides a top-docked toolbar container that paints a rounded, gradient-filled background from a
 * StyleToolBarProperty and hands four button styles to its child Button controls.
 * StyleToolBarProperty holds the gradient, a border flag and a border colour, and
 * StyleToolBarConverter lets the designer show it as an expandable sub-property. Toolbar copies
 * StyleNormal, StyleOver, StyleClick and StyleDisabled to a Button when it is added, and again to
 * every direct Button child when any of those four properties is replaced. Changing members inside
 * a style through its getter does not run that copy.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Globalization;
using System.Drawing.Design;
// Graphics.X(...) in this file are the shared drawing helpers, not System.Drawing.Graphics.
using Graphics = ZBCommonControls.DrawingHelper;


namespace ZBCommonControls
{
    /// <summary>
    /// By default the border is shown in black, and the gradient is whatever a new GradientInfo
    /// holds.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(StyleToolBarConverter))]
    public class StyleToolBarProperty
    {
        private GradientInfo _gradient = new GradientInfo();
        private bool _showBorder = true;
        private Color _borderColor = Color.Black;

        public StyleToolBarProperty()
        {
        }

        /// <summary>
        /// With content serialization the designer writes the gradient's own members, and the
        /// notify and refresh attributes update the owning toolbar's entry in the grid when it
        /// changes.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [NotifyParentProperty(true)]
        [RefreshProperties(RefreshProperties.All)]
        public GradientInfo GradientStyle
        {
            get
            {
                return _gradient;
            }
            set
            {
                _gradient = value;
            }
        }

        [NotifyParentProperty(true)]
        [RefreshProperties(RefreshProperties.All)]
        public bool ShowBorder
        {
            get
            {
                return _showBorder;
            }
            set
            {
                _showBorder = value;
            }
        }


        [NotifyParentProperty(true)]
        [RefreshProperties(RefreshProperties.All)]
        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value;
            }
        }

    }

    /// <summary>
    /// Converts to an empty string for the collapsed grid row, so only the expanded members show
    /// values; every other conversion goes to the base.
    /// </summary>
    internal class StyleToolBarConverter : ExpandableObjectConverter
    {
        public StyleToolBarConverter()
            : base()
        {
        }

        public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return string.Empty;
            else
                return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Children are laid out inside DockPadding, and Button children receive the toolbar's four
    /// styles.
    /// </summary>
    public class Toolbar : ContainerControl
    {

        /// <summary>
        /// Passed to the rounded-rectangle path built in PaintStyle.
        /// </summary>
        private Corners _corners = new Corners(1, 1, 1, 1);
        private StyleToolBarProperty _background = new StyleToolBarProperty();
        private StyleButtonProperty _styleNormal = new StyleButtonProperty();
        private StyleButtonProperty _styleOver = new StyleButtonProperty();
        private StyleButtonProperty _styleClick = new StyleButtonProperty();
        private StyleButtonProperty _styleDisabled = new StyleButtonProperty();

        /// <summary>
        /// Normal is transparent without a border, Over is transparent with an outline, and Click
        /// has a middle gradient without a border; Disabled keeps the defaults of a new
        /// StyleButtonProperty.
        /// </summary>
        public Toolbar()
            : base()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Selectable, false);

            ResizeRedraw = true;
            this.BackColor = Color.Transparent;
            this.Dock = DockStyle.Top;
            // Padding of 2 at the top and bottom and 4 at the sides keeps docked children off the
            // rounded edge.
            this.DockPadding.Top = 2;
            this.DockPadding.Bottom = 2;
            this.DockPadding.Left = 4;
            this.DockPadding.Right = 4;

            _styleNormal.ShowBorder = false;
            _styleNormal.GradientStyle.Style = GradientStyle.None;
            _styleNormal.GradientStyle.Color1 = Color.Transparent;

            _styleOver.GradientStyle.Style = GradientStyle.None;
            _styleOver.GradientStyle.Color1 = Color.Transparent;

            _styleOver.BorderColor = Color.FromArgb(100, 126, 190);
            _styleOver.ShowBorder = true;

            _styleClick.ShowBorder = false;
            _styleClick.GradientStyle.Style = GradientStyle.Middle;
            _styleClick.GradientStyle.Color1 = Color.FromArgb(245, 255, 255, 255);
            _styleClick.GradientStyle.Color2 = Color.FromArgb(190, 190, 210);

            StylesChange();
        }

        /// <summary>
        /// The setter ignores the value and always stores false, so the toolbar is never a tab
        /// stop; the grid does not show it.
        /// </summary>
        [Browsable(false)]
        public new bool TabStop
        {
            get
            {
                return base.TabStop;
            }
            set
            {
                base.TabStop = false;
            }
        }

        /// <summary>
        /// Reading the property, not only writing it, invalidates the whole control, so edits made
        /// to its members through the grid are repainted.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Bindable(true)]
        [Category("Appearance")]
        [RefreshProperties(RefreshProperties.All)]
        public Corners Corners
        {
            get
            {
                Invalidate(CreateRegion());
                return _corners;
            }
            set
            {
                _corners = value;
                Invalidate(CreateRegion());
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [Bindable(true)]
        [Category("Appearance")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public virtual StyleToolBarProperty Background
        {
            // Like Corners, a read also invalidates, because the designer edits the background's
            // members through this getter.
            get
            {
                Invalidate(CreateRegion());
                return _background;
            }
            set
            {
                _background = value;
                Invalidate(CreateRegion());
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Category("Appearance")]
        [NotifyParentProperty(true)]
        public virtual StyleButtonProperty StyleOver
        {
            // Replacing the style pushes it to every direct Button child through StylesChange;
            // editing its members in place does not.
            get
            {
                return _styleOver;
            }
            set
            {
                _styleOver = value;
                StylesChange();
            }
        }

        [Bindable(true)]
        [RefreshProperties(RefreshProperties.All)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Category("Appearance")]
        [NotifyParentProperty(true)]
        public virtual StyleButtonProperty StyleClick
        {
            get
            {
                return _styleClick;
            }
            set
            {
                _styleClick = value;
                StylesChange();
            }
        }

        [Bindable(true)]
        [NotifyParentProperty(true)]
        [RefreshProperties(RefreshProperties.All)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Category("Appearance")]
        public virtual StyleButtonProperty StyleDisabled
        {
            get
            {
                return _styleDisabled;
            }
            set
            {
                _styleDisabled = value;
                StylesChange();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [RefreshProperties(RefreshProperties.All)]
        [Bindable(true)]
        [Category("Appearance")]
        public virtual StyleButtonProperty StyleNormal
        {
            get
            {
                return _styleNormal;
            }
            set
            {
                _styleNormal = value;
                StylesChange();
            }
        }

        /// <summary>
        /// This override and the four after it only hide inherited members from the grid,
        /// serialization and binding; the values still pass to the base.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Bindable(false)]
        [Browsable(false)]
        [Localizable(false)]
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        [Bindable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override Image BackgroundImage
        {
            get
            {
                return base.BackgroundImage;
            }
            set
            {
                base.BackgroundImage = value;
            }
        }

        [Bindable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override RightToLeft RightToLeft
        {
            get
            {
                return base.RightToLeft;
            }
            set
            {
                base.RightToLeft = value;
            }
        }

        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Bindable(false)]
        [Browsable(false)]
        public override ContextMenu ContextMenu
        {
            get
            {
                return base.ContextMenu;
            }
            set
            {
                base.ContextMenu = value;
            }
        }

        [Bindable(false)]
        [Localizable(false)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool AllowDrop
        {
            get
            {
                return base.AllowDrop;
            }
            set
            {
                base.AllowDrop = value;
            }
        }

        /// <summary>
        /// Antialiasing smooths the rounded outline; PaintStyle draws all of the toolbar's own
        /// painting.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;

            PaintStyle(e, _background);
        }

        private void PaintStyle(PaintEventArgs e, StyleToolBarProperty style)
        {
            // One pixel less than the control so that the right and bottom border strokes fall
            // inside it, e.g. a 200x30 toolbar gives a 199x29 path.
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            GraphicsPath path = Graphics.GetRoundedRectanglePath(r, _corners);

            e.Graphics.FillPath(Graphics.GetGradientBrush(r, style.GradientStyle), path);
            // The border is stroked over the fill only when ShowBorder is set.
            if (style.ShowBorder)
            {
                Pen p = new Pen(style.BorderColor);
                e.Graphics.DrawPath(p, path);
            }
        }

        /// <summary>
        /// Returns the client area, so the Invalidate calls repaint the whole control, as .NET does
        /// for a null Region (Mono's Invalidate(Region) does not take null).
        /// </summary>
        private Rectangle CreateRegion()
        {
            return ClientRectangle;
        }

        /// <summary>
        /// Gives a newly added Button the four styles and sets Selectable to false on it;
        /// StylesChange later refreshes the styles but does not touch Selectable.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            ///
            /// Set the StylesChanges for the new control.
            ///
            if (e.Control is Button)
            {
                Button btn = (Button)e.Control;
                btn.StyleNormal = this.StyleNormal;
                btn.StyleOver = this.StyleOver;
                btn.StyleClick = this.StyleClick;
                btn.StyleDisabled = this.StyleDisabled;
                btn.Selectable = false;
            }

            base.OnControlAdded(e);
        }

        /// <summary>
        /// Walks only the direct children, so Buttons nested inside other containers keep their own
        /// styles.
        /// </summary>
        private void StylesChange()
        {
            ///
            /// Update all the buttons if this control styles change.
            ///
            foreach (Control c in Controls)
            {
                if (c is Button)
                {
                    Button btn = (Button)c;
                    btn.StyleNormal = this.StyleNormal;
                    btn.StyleOver = this.StyleOver;
                    btn.StyleClick = this.StyleClick;
                    btn.StyleDisabled = this.StyleDisabled;
                }
            }
        }
    }
}
