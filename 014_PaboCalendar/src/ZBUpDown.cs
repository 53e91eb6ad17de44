/*
 * A hand-drawn numeric spin box: a rounded, region-clipped box shows an integer, with a pair of
 * up/down image buttons at its right edge. Typing, arrow keys and the minus key change only a
 * pending value, m_editingValue, which the Text property shows. OnValidating clamps that value to
 * MinValue..MaxValue and commits it through Value, which raises ValueChanged; it runs on Return,
 * on leaving the control and on losing focus. Pressing a button changes Value directly and starts
 * a timer that keeps stepping, faster the longer the button is held. SetError replaces the buttons
 * with a warning mark and tooltip until the value changes or the control is entered again.
 */
using Pabo.Calendar.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Pabo.Calendar
{
    public class ZBUpDown : Control
    {



        #region Atributes

        private Character m_separator = Character.Comma;
        /// <summary>
        /// Committed value, written only by the Value setter; it can differ from m_editingValue
        /// until OnValidating runs.
        /// </summary>
        private int m_value;
        /// <summary>
        /// Timer ticks counted during the current button press; Add_Tick uses it to shorten the
        /// repeat interval, and OnMouseUp resets it to 0.
        /// </summary>
        private int m_cycles ;
        /// <summary>
        /// Pending value shown by Text and changed by keys. It may leave MinValue..MaxValue until
        /// OnValidating clamps it, and the Value setter resets it to the committed value.
        /// </summary>
        private int m_editingValue ;
        private Color m_focusedBorderColor = Color.Orange;
        private Color m_borderColor = Color.Black;
        private Color m_backColor = Color.White;
        private Color m_foreColor = Color.Black;
        private int m_maxValue = 100;
        private int m_minValue = 0;
        /// <summary>
        /// Area of the two stacked 14 by 14 buttons, whose top half means up; OnResize places it 17
        /// pixels from the right edge and 3 from the top.
        /// </summary>
        private RectangleF m_buttons;
        /// <summary>
        /// Normal, Highlighted while the mouse is over the buttons, or Up or Down while a half is
        /// held; it picks the button image and drives Add_Tick.
        /// </summary>
        private State m_buttonState = State.Normal;
        private BorderStyle m_border = BorderStyle.Fixed3D;
        /// <summary>
        /// Auto-repeat timer for a held button: OnMouseDown enables it, and OnMouseUp disables it
        /// and puts the interval back to 300 ms.
        /// </summary>
        private Timer m_add;
        /// <summary>
        /// Built anew by each SetError call and disposed by ClearError.
        /// </summary>
        private ToolTip m_errorMessage;
        private ToolTip m_info;
        private bool m_error;
        /// <summary>
        /// Set when minus is pressed while the pending value is 0, since an int can't hold -0; the
        /// next digit typed comes out negative and clears it.
        /// </summary>
        private bool m_hasNegativeZero;
        /// <summary>
        /// True after the control gets focus, so the first digit typed replaces the pending value
        /// instead of being appended to it.
        /// </summary>
        private bool m_firstInput;
        private string m_toolTipText;

        #endregion



        #region Events

        public event EventHandler ValueChanged;

        #endregion



        #region Constructors

        /// <summary>
        /// User painting with double buffering, plus a transparent base back colour, lets
        /// OnPaintBackground draw the rounded box while the parent shows at the corners; Selectable
        /// lets the control take focus and keys.
        /// </summary>
        public ZBUpDown()
        {
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.Selectable, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.Opaque, false);
            m_info = new ToolTip();
            m_info.IsBalloon = true;
            m_info.UseAnimation = true;
            m_info.UseFading = true;
            
             base.BackColor = Color.Transparent;
            m_buttons = new RectangleF();
            m_buttons.Size = new Size(14, 14);
            m_add = new Timer();
            // Delay in milliseconds before the first repeat; Add_Tick shortens it while the button
            // stays held.
            m_add.Interval = 300;
            m_add.Tick += Add_Tick;
            m_cycles = 0;
        }

        #endregion



        #region Buttons Press Event

        /// <summary>
        /// Timeline of a held button: ticks 1 and 2 step at 300 ms and tick 3 sets 100 ms. Tick 4
        /// matches neither branch, so it keeps 100 ms, and from tick 5 on the interval is 50 ms.
        /// Ticks outside Up or Down don't count.
        /// </summary>
        private void Add_Tick(object sender, EventArgs e)
        {
            if (m_buttonState == State.Up)
            {
                m_cycles++;
                // Goes through Value, so each repeat raises ValueChanged; the result stops at
                // MinValue/MaxValue.
                if (Value < MaxValue) Value++;
            }
            else if (m_buttonState == State.Down)
            {
                m_cycles++;
                if (Value > MinValue) Value--;
            }
            if (m_cycles > 2 && m_cycles < 4)
            {
                m_add.Interval = 100;
            }
            else if (m_cycles > 4)
            {
                m_add.Interval = 50;
            }
        }

        #endregion



        #region Methods

        /// <summary>
        /// Each call builds a new tooltip with the message and sets Error. That makes OnPaint draw
        /// a "!" in place of the buttons and OnPaintBackground draw a gradient strip behind it.
        /// </summary>
        public void SetError(string message)
        {
            m_errorMessage = new ToolTip();
            m_errorMessage.AutoPopDelay = 0;
            m_errorMessage.InitialDelay = 250;
            m_errorMessage.ReshowDelay = 250;
            m_errorMessage.ShowAlways = true;
            m_errorMessage.SetToolTip(this, message);
            Error = true;
            Invalidate();
        }

        /// <summary>
        /// Writes m_error directly rather than through Error, so it doesn't repaint by itself; its
        /// callers, the Value setter and OnEnter, invalidate afterwards.
        /// </summary>
        public void ClearError()
        {
            if (m_error)
            {
                if (m_errorMessage != null) m_errorMessage.Dispose();
                m_error = false;
            }
        }

        #endregion



        #region Properties

        /// <summary>
        /// When set, OnPaintBackground draws no fill and no error strip, and OnPaint uses the
        /// images whose resource names end in E.
        /// </summary>
        public bool ApplyEnterpriseStyle { get; set; }

        public bool Error
        {
            get
            {
                return m_error;
            }
            set
            {
                m_error = value;
                Invalidate();
            }
        }

        /// <summary>
        /// A FixedSingle request is stored as Fixed3D. OnPaint draws the inner and outer borders
        /// only for Fixed3D, so None is the one value that leaves them out.
        /// </summary>
        public BorderStyle Border
        {
            get
            {
                return m_border;
            }
            set
            {
                if (value == BorderStyle.FixedSingle)
                {
                    m_border = BorderStyle.Fixed3D;
                }
                else
                {
                    m_border = value;
                }
            }
        }

        /// <summary>
        /// Used by DrawInnerBorder in place of BorderColor while the control has focus.
        /// </summary>
        public virtual Color FocusedBorderColor
        {
            get
            {
                return m_focusedBorderColor;
            }
            set
            {
                m_focusedBorderColor = value;
                Invalidate();
            }
        }

        public virtual Color BorderColor
        {
            get
            {
                return m_borderColor;
            }
            set
            {
                m_borderColor = value;
                Invalidate(new Rectangle(this.Width - 10, this.Height - 10, this.Width, this.Height));
            }
        }

        /// <summary>
        /// Hides Control.BackColor: the base keeps Transparent from the constructor, and this value
        /// only fills the rounded path in OnPaintBackground.
        /// </summary>
        [DefaultValue(typeof(Color), "White")]
        public Color BackColor
        {
            get
            {
                return m_backColor;
            }
            set
            {
                m_backColor = value;
                Invalidate();
            }
        }

        [DefaultValue(typeof(Color), "Black")]
        public override Color ForeColor
        {
            get
            {
                return m_foreColor;
            }
            set
            {
                m_foreColor = value;
                Invalidate();
            }
        }

        public override bool Focused
        {
            get
            {
                return base.Focused;
            }
        }

        public Character Separator
        {
            get
            {
                return m_separator;
            }
            set
            {
                m_separator = value;
            }
        }

        /// <summary>
        /// An equal value does nothing. A new one also becomes the pending value, clears any error,
        /// raises ValueChanged and repaints. The setter does not clamp: the button paths check the
        /// bounds before stepping, and OnValidating clamps before assigning.
        /// </summary>
        public int Value
        {
            get
            {
                return m_value;
            }
            set
            {
                if (value != m_value)
                {
                    m_value = value;
                    m_editingValue = m_value;
                    ClearError();
                    if (ValueChanged != null)
                    {
                        ValueChanged(this, new EventArgs());
                    }
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Clamps the pending value into range and commits it. Example: MaxValue 100, Value 100,
        /// and the Up key makes the pending value 101. Return clamps it to 100, which equals Value,
        /// so no ValueChanged is raised.
        /// </summary>
        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            if (m_editingValue > MaxValue)
            {
                m_editingValue = MaxValue;
            }
            else if (m_editingValue < MinValue)
            {
                m_editingValue = MinValue;
            }
            Value = m_editingValue;
            base.OnValidating(e);
        }

        /// <summary>
        /// Not checked against MinValue; OnKeyPress also compares typed input with this bound.
        /// </summary>
        public int MaxValue
        {
            get
            {
                return m_maxValue;
            }
            set
            {
                m_maxValue = value;
            }
        }

        public int MinValue
        {
            get
            {
                return m_minValue;
            }
            set
            {
                m_minValue = value;
            }
        }

        /// <summary>
        /// Shows the pending value rather than Value, so keyed input is visible before it is
        /// committed; there is no setter.
        /// </summary>
        [Localizable(false)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            get
            {
                return m_editingValue.ToString();
            }
        }

        /// <summary>
        /// The selection always runs from 0 over the whole text, so DrawText highlights the entire
        /// number while the control has focus.
        /// </summary>
        [Localizable(false)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal int SelectionStart
        {
            get
            {
                return 0;
            }
        }

        [Localizable(false)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal int SelectionLength
        {
            get
            {
                return Text.Length;
            }
        }

        /// <summary>
        /// Shown through the balloon tooltip m_info, which is separate from the error tooltip.
        /// </summary>
        [Localizable(true)]
        public string ToolTipText
        {
            get
            {
                return m_toolTipText;
            }
            set
            {
                if (m_toolTipText != value)
                {
                    m_toolTipText = value;
                    m_info.SetToolTip(this, m_toolTipText);
                }
            }
        }

        #endregion



        #region Overriden Methods 

        /// <summary>
        /// Leaving commits the pending value. OnLostFocus does the same, and whichever runs second
        /// finds the value in range and equal, so it changes nothing.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            OnValidating(new System.ComponentModel.CancelEventArgs());
            Invalidate(ClientRectangle);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            OnValidating(new System.ComponentModel.CancelEventArgs());
        }

        /// <summary>
        /// Entering clears any error mark, so the buttons show again while editing.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            ClearError();
            Invalidate(ClientRectangle);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            m_firstInput = true;
        }

        /// <summary>
        /// Hovering moves the state only between Normal and Highlighted. A held Up or Down state
        /// therefore survives the pointer leaving the buttons until OnMouseUp.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_buttons.Contains(e.Location))
            {
                Cursor = Cursors.Hand;
                if (m_buttonState == State.Normal)
                {
                    m_buttonState = State.Highlighted;
                    Invalidate();
                }
            }
            else
            {
                Cursor = Cursors.IBeam;
                if (m_buttonState == State.Highlighted)
                {
                    m_buttonState = State.Normal;
                    Invalidate();
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// A press counts as a button press only if the pointer already highlighted the buttons;
        /// the top half steps up and the rest steps down. With the buttons at y 3 to 17, a press at
        /// y 8 falls in the up half (3 to 10) and one at y 12 steps down. Clicking elsewhere only
        /// takes focus.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (m_buttonState == State.Highlighted)
            {
                RectangleF buttonUp = m_buttons;
                buttonUp.Height /= 2;
                if (buttonUp.Contains(e.Location))
                {
                    m_buttonState = State.Up;
                    if (Value < MaxValue) Value++;
                }
                else
                {
                    m_buttonState = State.Down;
                    if (Value > MinValue) Value--;
                }

                Invalidate();

                // The first step happened just above; the timer adds repeats after 300 ms.
                m_add.Enabled = true;
            }
            else
            {
                Focus();
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Ends auto-repeat and restores the starting delay and tick count, then picks Highlighted
        /// or Normal by where the mouse was released.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (m_buttonState == State.Down || m_buttonState == State.Up)
            {
                if (m_buttons.Contains(e.Location))
                {
                    m_buttonState = State.Highlighted;
                }
                else
                {
                    m_buttonState = State.Normal;
                }
                Invalidate();

                m_add.Enabled = false;
                m_add.Interval = 300;
                m_cycles = 0;
            }
            base.OnMouseUp(e);

        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Picks the button image from m_buttonState and ApplyEnterpriseStyle. The text is drawn
        /// first, then either the image or, while Error is set, a "!" near the right edge.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {

            if (Border == BorderStyle.Fixed3D)
            {
                DrawInnerBorder(e);
                DrawOuterBorder(e);
            }

            Bitmap img;
            switch (m_buttonState)
            {
                case State.Normal:
                    if (ApplyEnterpriseStyle)
                    {
                        img =( Bitmap)Resources.ResourceManager.GetObject("NormalE",Resources.Culture);

                    }
                    else
                    {
                        img = (Bitmap)Resources.ResourceManager.GetObject("Normal", Resources.Culture);

                    }
                    break;
                case State.Highlighted:
                    if (ApplyEnterpriseStyle)
                    {
                        img = (Bitmap)Resources.ResourceManager.GetObject("highlightedE", Resources.Culture);

                    }
                    else
                    {
                        img = (Bitmap)Resources.ResourceManager.GetObject("Highlighted", Resources.Culture);
                    }
                    break;
                case State.Up:
                    if (ApplyEnterpriseStyle)
                    {
                        img = (Bitmap)Resources.ResourceManager.GetObject("upE", Resources.Culture);
                    }
                    else
                    {
                        img = (Bitmap)Resources.ResourceManager.GetObject("Up", Resources.Culture);
                    }
                    break;
                case State.Down:
                    if (ApplyEnterpriseStyle)
                    {
                        img = (Bitmap)Resources.ResourceManager.GetObject("downE", Resources.Culture);
                    }
                    else
                    {
                        img =  (Bitmap)Resources.ResourceManager.GetObject("Down", Resources.Culture);
                    }
                    break;
                default:
                    if (ApplyEnterpriseStyle)
                    {
                        img = (Bitmap)Resources.ResourceManager.GetObject("downE", Resources.Culture);
                    }
                    else
                    {
                        img = (Bitmap)Resources.ResourceManager.GetObject("Down", Resources.Culture);
                    }
                    break;
            }
            DrawText(e.Graphics);
            if (Error)
            {
                StringFormat strFormat = new StringFormat();
                strFormat.Alignment = StringAlignment.Center;
                strFormat.LineAlignment = StringAlignment.Center;
                Font fontIn = new Font("Arial Black", 10);
                e.Graphics.DrawString("!", fontIn, Brushes.WhiteSmoke, Width - 10, 9, strFormat);
            }
            else
            {
                e.Graphics.DrawImage(img, m_buttons);
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Unless ApplyEnterpriseStyle is set, fills the rounded box from GetPath with BackColor,
        /// or with WhiteSmoke when disabled. With Error set it also fills a vertical gradient strip
        /// over the right edge, from width-19 to width-2, with a darker line at its left, behind
        /// OnPaint's "!".
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            if (!ApplyEnterpriseStyle)
            {
                Brush fill;
                if (Enabled)
                {
                    fill = new SolidBrush(BackColor);
                }
                else
                {
                    fill = Brushes.WhiteSmoke;
                }

                GraphicsPath path = GetPath();

                pevent.Graphics.FillPath(fill, path);


                if (Error)
                {
                    GraphicsPath pathE = new GraphicsPath();
                    int width = this.Width;
                    int height = this.Height;
                    Point[] generalPointsE = {new Point(width - 19, 1),
                                        new Point(width - 4, 1),
                                        new Point(width - 4, 1),
                                        new Point(width - 2, 3),
                                        new Point(width - 2, 3),
                                        new Point(width - 2, height - 4),
                                        new Point(width - 2, height - 4),
                                        new Point(width - 4, height - 2),
                                        new Point(width - 4, height - 2),
                                        new Point(width - 19, height - 2),
                                        new Point(width - 19, height - 2),
                                        new Point(width - 19, 1)};

                    fill = new LinearGradientBrush(new Point(width - 19, 1), new Point(width - 19, height - 2), Color.FromArgb(255, 204, 1), Color.FromArgb(175, 139, 1));
                    pevent.Graphics.DrawLine(new Pen(Color.FromArgb(151, 121, 0)), new Point(width - 20, height - 2), new Point(width - 20, 1));
                    pathE.AddLines(generalPointsE);
                    pevent.Graphics.FillPath(fill, pathE);
                }
            }
        }

        #endregion        



        #region Private Methods

        /// <summary>
        /// Builds the outline one pixel in from the edge, with each corner cut by two pixels;
        /// DrawInnerBorder strokes the same shape.
        /// </summary>
        private GraphicsPath GetPath()
        {
            int width = this.Width;
            int height = this.Height;

            Point[] generalPoints = {new Point(3, 1),
                                        new Point(width - 4, 1),
                                        new Point(width - 4, 1),
                                        new Point(width - 2, 3),
                                        new Point(width - 2, 3),
                                        new Point(width - 2, height - 4),
                                        new Point(width - 2, height - 4),
                                        new Point(width - 4, height - 2),
                                        new Point(width - 4, height - 2),
                                        new Point(3, height - 2),
                                        new Point(3, height - 2),
                                        new Point(1, height - 4),
                                        new Point(1, height - 4),
                                        new Point(1, 3),
                                        new Point(1, 3),
                                        new Point(3, 1)};

            GraphicsPath path = new GraphicsPath();
            path.AddLines(generalPoints);

            return path;
        }


        #endregion



        #region Overriden Methods nr2

        /// <summary>
        /// Digit keys go to the base class. Otherwise only Up, Down and Subtract count as input
        /// keys, so the arrows reach OnKeyDown instead of moving focus. The char cast matches
        /// Keys.D0 to D9, whose codes equal '0' to '9'.
        /// </summary>
        protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
        {
            return char.IsDigit((char)keyData) ? base.IsInputKey(keyData) : keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Subtract;
        }

        /// <summary>
        /// The clipping region and the button position both depend on the size, so both are rebuilt
        /// on every resize.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            CreateRegion();
            m_buttons.Location = new Point(Width - 17, 3);
        }

        /// <summary>
        /// Keys change only the pending value; nothing reaches Value until Return runs OnValidating
        /// or focus leaves. Up and Down are not bounded here, unlike the mouse buttons.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Up:
                    m_editingValue++;
                    break;
                case Keys.Down:
                    m_editingValue--;
                    break;
                case Keys.Delete:
                    // Delete resets the pending value to 0.
                    m_editingValue = 0;
                    break;
                case Keys.Back:
                    // Backspace drops the last digit of the pending value. Example: 2024 gives 202.
                    m_editingValue = m_editingValue / 10;
                    break;
                // Negates a nonzero pending value; at 0 it toggles m_hasNegativeZero instead, so
                // the next digit comes out negative.
                case Keys.Subtract:
                    if (m_editingValue != 0)
                    {
                        m_editingValue *= -1;
                    }
                    else
                    {
                        m_hasNegativeZero = !m_hasNegativeZero;
                    }
                    break;
                case Keys.Return:
                    OnValidating(new System.ComponentModel.CancelEventArgs());
                    break;
            }
            Invalidate();
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Appends a typed digit to the pending value: 12 then 3 gives 123, -12 then 3 gives -123,
        /// and 0 after minus, then 5, gives -5. A result above MaxValue restarts from the digit
        /// alone: with MaxValue 100, 45 then 6 gives 456, which becomes 6. The first digit after
        /// gaining focus starts from 0, replacing the old number.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (char.IsNumber(e.KeyChar))
            {
                if (m_firstInput)
                {
                    m_editingValue = 0;
                }
                int sign = m_hasNegativeZero ? -1 : 1;
                int tempEditingValue;
                int newInput = e.KeyChar - '0';
                if (m_editingValue >= 0)
                {
                    tempEditingValue = (m_editingValue * 10 + newInput) * sign;
                }
                else
                {
                    tempEditingValue = (m_editingValue * 10 - newInput);
                }
                if (tempEditingValue > m_maxValue)
                {
                    tempEditingValue = newInput;
                }
                m_editingValue = tempEditingValue;
                // Any digit uses up the pending minus and the first-input state.
                m_hasNegativeZero = false;
                m_firstInput = false;
            }
            Invalidate();
            base.OnKeyPress(e);
        }

        #endregion



        #region Drawing Methods

        /// <summary>
        /// While focused, the selection covers the whole number. Begin is then 4, as an empty
        /// prefix measures Size.Empty, and end is the full text width plus 4, so the number is
        /// drawn in highlight colours over a highlight box. Otherwise the text is drawn plainly, in
        /// GrayText when disabled.
        /// </summary>
        private void DrawText(System.Drawing.Graphics g)
        {
            // The pieces are cut from the whole text, as the unselected text is drawn: the selection
            // always covers the whole text, so it ran past the shortened one (whose search, started
            // at Width * 100 / textWidth, also ran past the text).
            string wantedText = Text;
            if (SelectionLength > 0 && this.Focused)
            {
                int selectionLength = Math.Min(SelectionLength, wantedText.Length - SelectionStart);
                float begin = GetTextSize(g, wantedText.Substring(0, SelectionStart), this.Font, this.Size).Width + 4;
                float end = GetTextSize(g, wantedText.Substring(0, SelectionStart + selectionLength), this.Font, this.Size).Width + 4;
                float height = this.Font.Height + 1;
                g.FillRectangle(SystemBrushes.Highlight, begin, 3, end - begin + 1, this.Font.Height);
                g.DrawString(wantedText.Substring(0, SelectionStart), this.Font, new SolidBrush(m_foreColor), 2, 3);
                g.DrawString(wantedText.Substring(SelectionStart, selectionLength), this.Font, SystemBrushes.HighlightText, begin - 2, 3);
                g.DrawString(wantedText.Substring(SelectionStart + selectionLength, wantedText.Length - (SelectionStart + selectionLength)), this.Font, System.Drawing.SystemBrushes.ControlText, end - 2, 3);
            }
            else
            {
                g.DrawString(Text, this.Font, this.Enabled ? new SolidBrush(m_foreColor) : System.Drawing.SystemBrushes.GrayText, 2, 3);
            }
        }

        /// <summary>
        /// When the text is wider than the box, it is cut to the characters that fit, searching
        /// from a start guess of the text length scaled by Width/textWidth.
        /// </summary>
        private string DecideVisibleText(System.Drawing.Graphics g)
        {
            // Example: 8 characters measuring 100 pixels in a 50-pixel control give a start guess
            // of 8 * 50 / 100 = 4 characters, which SearchPointedChar then moves forward or back.
            int textWidth = GetTextSize(g, this.Text, this.Font, this.Size).Width + 4;
            if (textWidth > Width - 4)
            {
                int pointedChar = SearchPointedChar(Math.Min(this.Text.Length, this.Text.Length * this.Width / textWidth), this.Width);
                return this.Text.Substring(0, pointedChar);
            }
            else
                return this.Text;
        }

        /// <summary>
        /// Searches for how many leading characters of Text end near MouseCursor pixels, starting
        /// at x. If the first x characters end before it, the search walks forward until a prefix
        /// reaches it; otherwise it walks back until one falls within it. It returns Text.Length
        /// when no forward prefix reaches it, and 0 when no backward one fits.
        /// </summary>
        private int SearchPointedChar(int x, int MouseCursor)
        {
            string testerText = this.Text.Substring(0, x);
            if (MouseCursor > GetTextSize(this.CreateGraphics(), testerText, this.Font, this.Size).Width + 4)
            {
                for (int i = x + 1; i < this.Text.Length; i++)
                {
                    testerText = this.Text.Substring(0, i);
                    if (MouseCursor <= GetTextSize(this.CreateGraphics(), testerText, this.Font, this.Size).Width + 3)
                    {
                        return i - 1;
                    }
                }
                return this.Text.Length;
            }
            else
            {
                for (int i = x - 1; i >= 0; i--)
                {
                    testerText = this.Text.Substring(0, i);
                    if (MouseCursor >= GetTextSize(this.CreateGraphics(), testerText, this.Font, this.Size).Width + 3)
                        return i + 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Measures the text with MeasureCharacterRanges over one range spanning the whole string,
        /// laid out in a rectangle of the given size, and returns the rounded bounds. Trailing
        /// spaces count, and empty text gives Size.Empty.
        /// </summary>
        protected System.Drawing.Size GetTextSize(System.Drawing.Graphics graphics, string text, System.Drawing.Font font, System.Drawing.Size size)
        {
            if (text.Length == 0) return System.Drawing.Size.Empty;
            var format = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.FitBlackBox | System.Drawing.StringFormatFlags.MeasureTrailingSpaces);
            var rectangle = new System.Drawing.RectangleF(0, 0, size.Width, size.Height);
            CharacterRange[] ranges = { new CharacterRange(0, text.Length) };
            Region[] regions = new Region[1];
            format.SetMeasurableCharacterRanges(ranges);
            regions = graphics.MeasureCharacterRanges(text, font, rectangle, format);
            Rectangle regionRect = Rectangle.Round(regions[0].GetBounds(graphics));
            return new Size(regionRect.Width, regionRect.Height);
        }

        /// <summary>
        /// Strokes the same cut-corner outline as GetPath, in FocusedBorderColor while focused and
        /// in BorderColor otherwise.
        /// </summary>
        private void DrawInnerBorder(PaintEventArgs e)
        {
            int width = this.Width;
            int height = this.Height;
            Pen innerPen;
            if (Focused)
            {
                innerPen = new Pen(this.FocusedBorderColor);
            }
            else
            {
                innerPen = new Pen(this.BorderColor);
            }
            e.Graphics.DrawLine(innerPen, 3, 1, width - 4, 1);
            e.Graphics.DrawLine(innerPen, 3, height - 2, width - 4, height - 2);
            e.Graphics.DrawLine(innerPen, 1, 3, 1, height - 4);
            e.Graphics.DrawLine(innerPen, width - 2, 3, width - 2, height - 4);
            e.Graphics.DrawLine(innerPen, 3, 1, 1, 3);
            e.Graphics.DrawLine(innerPen, width - 4, 1, width - 2, 3);
            e.Graphics.DrawLine(innerPen, 3, height - 2, 1, height - 4);
            e.Graphics.DrawLine(innerPen, width - 4, height - 2, width - 2, height - 4);
            innerPen.Dispose();
        }

        /// <summary>
        /// Draws a translucent white rim one pixel outside the inner border, its alpha rising from
        /// 10 at the top to 80 at the bottom.
        /// </summary>
        private void DrawOuterBorder(PaintEventArgs e)
        {
            int width = this.Width;
            int height = this.Height;

            //Outer border
            Brush outerBrush = new LinearGradientBrush(this.ClientRectangle, Color.FromArgb(10, Color.White), Color.FromArgb(80, Color.White), 90);
            Pen outerPen = new Pen(outerBrush);

            e.Graphics.DrawLine(outerPen, 2, 0, 0, 2);
            e.Graphics.DrawLine(outerPen, 2, 1, 1, 2);
            e.Graphics.DrawLine(outerPen, width - 3, 0, width - 1, 2);
            e.Graphics.DrawLine(outerPen, width - 3, 1, width - 2, 2);
            e.Graphics.DrawLine(outerPen, 2, height - 1, 0, height - 3);
            e.Graphics.DrawLine(outerPen, 3, height - 1, 0, height - 4);
            e.Graphics.DrawLine(outerPen, width - 3, height - 1, width - 1, height - 3);
            e.Graphics.DrawLine(outerPen, width - 3, height - 2, width - 2, height - 3);

            e.Graphics.DrawLine(outerPen, 2, 0, width - 3, 0);
            e.Graphics.DrawLine(outerPen, 4, height - 1, width - 4, height - 1);
            e.Graphics.DrawLine(outerPen, 0, 2, 0, height - 5);
            e.Graphics.DrawLine(outerPen, width - 1, 2, width - 1, height - 4);


            outerPen.Dispose();
            outerBrush.Dispose();
        }

        /// <summary>
        /// Clips the control to an octagon with cut corners, so painting and mouse input stop at
        /// that shape; OnResize rebuilds it for each new size.
        /// </summary>
        private void CreateRegion()
        {
            int width = this.Width;
            int height = this.Height;
            System.Drawing.Point[] generalPoints = {new System.Drawing.Point(2, 0),
                                                new System.Drawing.Point(0, 2),
                                                new System.Drawing.Point(0, height - 3),
                                                new System.Drawing.Point(3, height),
                                                new System.Drawing.Point(width - 3, height),
                                                new System.Drawing.Point(width, height - 3),
                                                new System.Drawing.Point(width, 2),
                                                new System.Drawing.Point(width - 2, 0)};

            GraphicsPath newPath = new GraphicsPath();
            newPath.AddLines(generalPoints);
            newPath.CloseFigure();
            this.Region = new Region(newPath);
        } 
        #endregion



        #region Types

        /// <summary>
        /// Highlighted means the pointer is over the buttons; Up and Down mean that half is held.
        /// </summary>
        public enum State
        {
            Normal,
            Highlighted,
            Up,
            Down
        }

        /// <summary>
        /// Each value is the character code of '.' or ','.
        /// </summary>
        public enum Character
        {
            Dot = 46,
            Comma = 44
        }

        #endregion



    }



}
