/*
 * Draws a single-line date field with a drop-down calendar, where the user edits the day, month
 * and year parts of the formatted text with digits, arrow keys and the mouse. FindEditableText
 * parses the format into a per-character template of numbered groups. The selected group,
 * selection start and length come from that template; they drive the highlight in DrawText and
 * tell OnKeyPress and OnKeyDown which date part to change. Typed year digits are held in NewYear
 * until four arrive or focus leaves, and Text shows them in place meanwhile. Every change goes
 * through Value, which clamps to MinDate and MaxDate, leaves the null state, updates the calendar
 * and raises ValueChanged.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System;

namespace ZBCommonControls
{
    /// <summary>
    /// The height is forced to 20 in OnResize, and the rounded outline is applied again as the
    /// control's Region on every paint.
    /// </summary>
    public class ZBDateTimePicker : ToolTipControl
    {
        #region Variables

        /// <summary>
        /// Mirrors the pop-up's visibility only while it is shown and hidden through DroppedDown.
        /// </summary>
        private bool _droppedDown;
        private bool _error;
        private bool _pressed;
        /// <summary>
        /// Gates IsNull: while false, IsNull can never become true.
        /// </summary>
        private bool _isNullable;
        private bool _isNull;
        /// <summary>
        /// Set by PaintButton on each paint and used by the mouse handlers for hit tests; it keeps
        /// its last value while the error badge replaces the button.
        /// </summary>
        private Rectangle _buttonRectangle;
        private Popup dropDown;
        private Pabo.Calendar.MonthCalendar calendar;
        /// <summary>
        /// Current .NET date format used to render Text; swapped between the null string and
        /// NotNullFormat by IsNull.
        /// </summary>
        private string _format;
        private InputTemplate _formatTemplate;
        /// <summary>
        /// Stays null until NotNullFormat is assigned; the Format setter ignores null, so the
        /// current format then stays in place.
        /// </summary>
        private string _notNullFormat;
        /// <summary>
        /// Date part under SelectionStart, refreshed by that setter; it decides what digits and
        /// Up/Down change.
        /// </summary>
        private DataType _currentType;
        private int _SelectionLength;
        private int _SelectionStart;
        /// <summary>
        /// Index of the last group found by FindEditableText (2 for "dd/MM/yyyy"); -1 before any
        /// parse.
        /// </summary>
        private int maxGroup;
        private int selectedGroup;
        /// <summary>
        /// Year digits typed so far, or -1 when no year edit is pending; committed at four digits
        /// in OnKeyPress or on leaving the control.
        /// </summary>
        private int NewYear;
        private DateTime _MaxDate;
        private DateTime _MinDate;
        private DateTime _value;
        private ToolTip error;
        /// <summary>
        /// Set when a group is newly selected, so the next digit starts a fresh number instead of
        /// being appended; the Value setter and each key press clear it. Example: day 1, group just
        /// selected, typing 5 gives day 5 rather than 15.
        /// </summary>
        private bool justChanged;

        #endregion

        #region Events

        public event EventHandler ValueChanged;
        public event EventHandler IsNullChanged;

        #endregion

        #region Constructors

        public ZBDateTimePicker()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Opaque, false);

            // Defaults in effect before the format is parsed; FindEditableText below sets maxGroup
            // and selectedGroup for real.
            this._currentType = DataType.Day;
            this.maxGroup = -1;
            this.selectedGroup = -1;
            this.NewYear = -1;
            this._formatTemplate = new InputTemplate();
            // The base colour stays transparent; the public BackColor hides it and is only used to
            // fill the rounded path in OnPaintBackground.
            base.BackColor = Color.Transparent;
            this._isNullable = true;
            this._MaxDate = new DateTime(9998, 12, 31);
            this._MinDate = new DateTime(1900, 1, 1);
            this._format = "dd/MM/yyyy";
            // The calendar must exist before Value is assigned, because the Value setter writes
            // calendar.Value.
            this.calendar = new Pabo.Calendar.MonthCalendar();
            this.calendar.TabIndex = 1;
            this.calendar.ShowYear = true;
            this.calendar.MaxDate = this.MaxDate;
            this.calendar.MinDate = this.MinDate;
            this.dropDown = new Popup(this.calendar);
            this.dropDown.UseFadeEffect = false;
            // Value is set before the format is parsed, because selecting group 0 clamps the
            // selection against Text, which is rendered from Value.
            this.Value = DateTime.Today;
            this.calendar.DaySelected += new Pabo.Calendar.DaySelectedEventHandler(this.calendar_DaySelected);
            // For "dd/MM/yyyy" this builds groups 0 (day), 1 (month) and 2 (year) and selects the
            // day group.
            this.FindEditableText(this.Format);
        }

        #endregion

        #region Public Properties

        private Color _BackColor = Color.White;
        private Color _focusedBorderColor = Color.Orange;
        private Color _borderColor = Color.Black;
        private bool _borders = true;
        /// <summary>
        /// The only format letters treated as editable; every other character becomes a fixed mask
        /// position in the template.
        /// </summary>
        private string InputChars = "dMy";
        private string _nullValueString = "dd/MM/yyyy";

        /// <summary>
        /// Format shown while IsNull is true; changing it while null re-parses the template at
        /// once.
        /// </summary>
        [Localizable(true)]
        [DefaultValue("'Unknown'")]
        public string NullValueString
        {
            get
            {
                return this._nullValueString;
            }
            set
            {
                if (this._nullValueString != value)
                {
                    this._nullValueString = value;
                    if (this._isNull)
                    {
                        this.Format = value;
                    }
                }
            }
        }

        /// <summary>
        /// Format shown while not null; while null it is stored and only applied at the next change
        /// of IsNull to false.
        /// </summary>
        [Localizable(true)]
        [DefaultValue("'dd/MM/yyyy'")]
        public string NotNullFormat
        {
            get
            {
                return this._notNullFormat;
            }
            set
            {
                if (this._notNullFormat != value)
                {
                    this._notNullFormat = value;
                    if (!this._isNull)
                    {
                        this.Format = this._notNullFormat;
                    }
                }
            }
        }

        /// <summary>
        /// The effective state is value &amp;&amp; IsNullable, so asking for null on a non-nullable
        /// control is ignored. Format is switched and IsNullChanged raised only on a real change.
        /// </summary>
        public bool IsNull
        {
            get
            {
                return this._isNull;
            }
            set
            {
                if (this._isNull != (value && this.IsNullable))
                {
                    this._isNull = value && this.IsNullable;
                    if (this._isNull)
                    {
                        this.Format = this._nullValueString;
                    }
                    else
                    {
                        this.Format = this._notNullFormat;
                    }

                    if (IsNullChanged != null)
                    {
                        IsNullChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Changing this does not clear an existing null state; it only affects later assignments
        /// to IsNull.
        /// </summary>
        [DefaultValue(true)]
        public bool IsNullable
        {
            get
            {
                return this._isNullable;
            }
            set
            {
                this._isNullable = value;
            }
        }

        /// <summary>
        /// Repaints only when the value actually changes.
        /// </summary>
        [DefaultValue(true)]
        public bool ShowBorder
        {
            get
            {
                return this._borders;
            }
            set
            {
                if (this._borders != value)
                {
                    this._borders = value;
                    this.Invalidate();
                }
            }
        }

        public virtual Color FocusedBorderColor
        {
            get
            {
                return this._focusedBorderColor;
            }
            set
            {
                this._focusedBorderColor = value;
                this.Invalidate();
            }
        }

        public virtual Color BorderColor
        {
            get
            {
                return this._borderColor;
            }
            set
            {
                this._borderColor = value;
                this.Invalidate(new Rectangle(this.Width - 10, this.Height - 10, this.Width, this.Height));
            }
        }

        /// <summary>
        /// Hides Control.BackColor; the stored colour fills the rounded background path, and
        /// disabled controls use WhiteSmoke instead.
        /// </summary>
        [DefaultValue(typeof(Color), "White")]
        public new Color BackColor
        {
            get
            {
                return this._BackColor;
            }
            set
            {
                this._BackColor = value;
                this.Invalidate();
            }
        }

        private Color _foreColor = Color.Empty;

        [Browsable(false)]
        [Obsolete("This property has been subbed by the TextColor property", true)]
        public override Color ForeColor
        {
            get
            {
                return this.dropDown.ForeColor;
            }
            set
            {
                this.dropDown.ForeColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// An unset (Empty) colour reads as Black; setting it also pushes the colour to the pop-up.
        /// </summary>
        [DefaultValue(typeof(Color), "Black")]
        public Color TextColor
        {
            get
            {
                if (this._foreColor == Color.Empty)
                {
                    return Color.Black;
                }
                return this._foreColor;
            }
            set
            {
                this._foreColor = value;
                this.dropDown.ForeColor = this._foreColor;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Uses ContainsFocus, so focus on a child also counts as focused for border colour and
        /// selection drawing.
        /// </summary>
        public override bool Focused
        {
            get
            {
                return this.ContainsFocus;
            }
        }

        /// <summary>
        /// Stores the value clamped to MinDate..MaxDate, e.g. 9999-01-01 with the default MaxDate
        /// is stored as 9998-12-31.
        /// </summary>
        public DateTime Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Cleared on every assignment, so digits typed after any value change are appended
                // to the current number.
                justChanged = false;
                // An equal value still goes through while null, so assigning any date leaves the
                // null state.
                if (value != _value || this.IsNull)
                {
                    this._value = value;

                    if (value > this.MaxDate)
                    {
                        this._value = this.MaxDate;
                    }
                    else if (value < this.MinDate)
                    {
                        this._value = this.MinDate;
                    }
                    else
                    {
                        this._value = value;
                    }
                    // Leaving null happens before ValueChanged is raised, so handlers see the
                    // non-null state and format.
                    this.IsNull = false;
                    this.calendar.Value = value;
                    this.Invalidate();
                    if (this.ValueChanged != null)
                    {
                        this.ValueChanged(this, new EventArgs());
                    }
                }
                // Runs even when nothing changed, so any assignment removes an error badge.
                this.ClearError();
            }
        }

        public bool DroppedDown
        {
            get
            {
                return this._droppedDown;
            }
            set
            {
                // Only transitions reach ShowDropDown or HideDropDown, so repeated assignments of
                // the same value do nothing.
                if (this._droppedDown != value)
                {
                    this._droppedDown = value;
                    if (value)
                    {
                        this.ShowDropDown();
                    }
                    else
                    {
                        this.HideDropDown();
                    }
                }
            }
        }

        private bool Pressed
        {
            get
            {
                return _pressed;
            }
            set
            {
                _pressed = value;
            }
        }

        /// <summary>
        /// While a year edit is pending, the typed digits replace the year pattern, left-padded to
        /// four characters. Example: "dd/MM/yyyy" with NewYear 20 inserts "  20" before the first
        /// 'y', then removes the run from the first to the last 'y', leaving "dd/MM/  20". The text
        /// keeps its length, so selection positions still match.
        /// </summary>
        [Browsable(false)]
        public override string Text
        {
            get
            {
                if (this.NewYear < 0 || this.IsNull)
                {
                    return this.Value.ToString(Format);
                }
                string year = Format.Insert(Format.IndexOf('y'), NewYear.ToString().PadLeft(4));
                year = year.Remove(year.IndexOf('y'), year.LastIndexOf('y') + 1 - year.IndexOf('y'));
                return this.Value.ToString(year);
            }
        }

        /// <summary>
        /// Null is ignored; any other value re-parses the template, which also reselects group 0.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        private string Format
        {
            get
            {
                return this._format;
            }
            set
            {
                if (value != null)
                {
                    this._format = value;
                    this.FindEditableText(value);
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Clamped to 0..Text.Length, and every move refreshes _currentType from the template, so
        /// the caret position decides which date part keys edit.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private int SelectionStart
        {
            get
            {
                return this._SelectionStart;
            }
            set
            {
                if (value < 0)
                {
                    this._SelectionStart = 0;
                }
                else if (value > Text.Length)
                {
                    this._SelectionStart = Text.Length;
                }
                else
                {
                    this._SelectionStart = value;
                }
                this._currentType = this._formatTemplate.SelectedType(this.SelectionStart);
            }
        }

        /// <summary>
        /// Clamped so that start plus length never passes Text.Length, which keeps the Substring
        /// calls in DrawText in range; it reads _SelectionStart, so start must be set first.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private int SelectionLength
        {
            get
            {
                return this._SelectionLength;
            }
            set
            {
                if (value < 0)
                {
                    this._SelectionLength = 0;
                }
                else
                {
                    if (value + this._SelectionStart > Text.Length)
                    {
                        this._SelectionLength = Text.Length - this._SelectionStart;
                    }
                    else
                    {
                        this._SelectionLength = value;
                    }
                }
            }
        }

        protected InputTemplate FormatTemplate
        {
            get
            {
                return this._formatTemplate;
            }
            set
            {
                this._formatTemplate = value;
            }
        }

        /// <summary>
        /// Marks justChanged, then sets start before length, because the length clamp depends on
        /// the start.
        /// </summary>
        protected int SelectedGroup
        {
            get
            {
                return this.selectedGroup;
            }
            set
            {
                this.justChanged = true;
                this.selectedGroup = value;
                this.SelectionStart = this._formatTemplate.FindStart(this.selectedGroup);
                this.SelectionLength = this._formatTemplate.FindLength(this.SelectionStart, this.selectedGroup);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Only later assignments to Value are clamped; the current Value is not re-checked here.
        /// </summary>
        public DateTime MaxDate
        {
            get
            {
                return this._MaxDate;
            }
            set
            {
                this._MaxDate = value;
                this.calendar.MaxDate = value;
            }
        }

        public DateTime MinDate
        {
            get
            {
                return this._MinDate;
            }
            set
            {
                this._MinDate = value;
                this.calendar.MinDate = value;
            }
        }

        /// <summary>
        /// Repaints only the right-hand 20-pixel strip where the badge or the button is drawn.
        /// </summary>
        protected bool Error
        {
            get
            {
                return this._error;
            }
            set
            {
                if (value != this._error)
                {
                    this._error = value;
                    Rectangle rec = new Rectangle(Width - 20, 1, 20, Height - 1);
                    Invalidate(rec);
                }
            }
        }

        #endregion

        #region Public Methods

        [DefaultValue(Pabo.Calendar.YearDisplayMode.Label)]
        [Description("Indicates wether the year should be displayed in calendar's header as text or in up-down number box.")]
        public Pabo.Calendar.YearDisplayMode YearDisplayMethod
        {
            get
            {
                return this.calendar.YearDisplayMethod;
            }
            set
            {
                if (this.calendar.YearDisplayMethod != value)
                {
                    this.calendar.YearDisplayMethod = value;
                    this.Invalidate();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The drop-down is not among the child controls, so it is disposed here; under Mono a
        /// drop-down once shown and left to the finalizer crashes the process.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.dropDown.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Acts only while the pop-up is open; it closes the pop-up through DroppedDown so the
        /// stored flag stays in step.
        /// </summary>
        private void calendar_DaySelected(object sender, Pabo.Calendar.DaySelectedEventArgs e)
        {
            if (this.DroppedDown)
            {
                this.Value = e.Days;
                this.DroppedDown = false;
            }
        }

        /// <summary>
        /// The pop-up is closed first, then a pending year is committed. One or two digits below 50
        /// go to the 2000s and 50 to 99 to the 1900s (7 becomes 2007, 85 becomes 1985); larger
        /// numbers are used as they are, and Value clamps them to MinDate.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            this.DroppedDown = false;
            if (this.NewYear > -1)
            {
                if (this.NewYear < 50)
                {
                    this.NewYear += 2000;
                }
                else if (this.NewYear < 100)
                {
                    this.NewYear += 1900;
                }
                // The day is clamped to the new month length, e.g. 29 February with the year 2023
                // becomes 28 February.
                this.Value = new DateTime(this.NewYear, this.Value.Month, Math.Min(this.Value.Day, DateTime.DaysInMonth(this.NewYear, this.Value.Month)));
                this.NewYear = -1;
            }
            base.OnLeave(e);
            Invalidate(ClientRectangle);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            this.ClearError();
            Invalidate(ClientRectangle);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// The region is rebuilt on each paint so a resize keeps the rounded shape. The button at
        /// Width-18 is skipped in error state because the badge takes its place, and text is drawn
        /// last so it lies on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            int _xPos = Width - 16;
            CreateRegion();
            if (this._borders)
            {
                DrawInnerBorder(e);
                DrawOuterBorder(e);
            }
            if (!_error)
                PaintButton(e.Graphics, _xPos - 2, 3, 15, Height - 7);

            DrawText(e.Graphics);
            base.OnPaint(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this._buttonRectangle.Contains(e.Location))
            {
                Cursor = Cursors.Hand;
            }
            else
            {
                Cursor = Cursors.IBeam;
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Fills the rounded path with the back colour. In error state the path stops 20 pixels
        /// from the right, and that strip gets a yellow gradient with a darker dividing line.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            Brush backBrush;
            if (Enabled)
            {
                backBrush = new SolidBrush(BackColor);
            }
            else
            {
                backBrush = Brushes.WhiteSmoke;
            }
            GraphicsPath p2 = this.GetPath(Width, Height);
            pevent.Graphics.FillPath(backBrush, p2);

            if (_error)
            {
                GraphicsPath p = new GraphicsPath();
                int _xPos = Width;
                int _y = Height;

                Point[] pts = new Point[] {
                        new Point(_xPos - 19, 1), 
                        new Point(_xPos - 4, 1),
                        new Point(_xPos - 4, 1),
                        new Point(_xPos - 2, 3),
                        new Point(_xPos - 2, 3),
                        new Point(_xPos - 2, _y - 4),
                        new Point(_xPos - 2, _y - 4),
                        new Point(_xPos - 4, _y-2),
                        new Point(_xPos - 4, _y-2),
                        new Point(_xPos - 19, _y-2),
                        new Point(_xPos - 19, _y-2),
                        new Point(_xPos - 19, 1),
                    };
                backBrush = new LinearGradientBrush(new Point(_xPos - 19, 1), new Point(_xPos - 19, _y - 2), Color.FromArgb(255, 204, 1), Color.FromArgb(175, 139, 1));
                pevent.Graphics.DrawLine(new Pen(Color.FromArgb(151, 121, 0)), new Point(_xPos - 20, _y - 2), new Point(_xPos - 20, 1));
                p.AddLines(pts);
                pevent.Graphics.FillPath(backBrush, p);
            }
        }

        /// <summary>
        /// Outline with two-pixel diagonal corners; in error state the right edge moves to X-20
        /// with square corners so the badge strip sits beside it.
        /// </summary>
        private GraphicsPath GetPath(int X, int Y)
        {
            GraphicsPath p = new GraphicsPath();
            Point[] pts;
            if (_error)
            {
                pts = new Point[] {
                        new Point(3, 1),
                        new Point(X - 19, 1),
                        new Point(X - 20, 1),
                        new Point(X - 20, Y - 2),
                        new Point(X - 20, Y -2),
                        new Point(3, Y - 2),
                        new Point(3, Y-2),
                        new Point(1, Y-4),
                        new Point(1, Y-4),
                        new Point(1, 3),
                        new Point(1, 3),
                        new Point(3, 1),
                    };
            }
            else
            {
                pts = new Point[] {
                        new Point(3, 1),
                        new Point(X - 4, 1),
                        new Point(X - 4, 1),
                        new Point(X - 2, 3),
                        new Point(X - 2, 3),
                        new Point(X - 2, Y - 4),
                        new Point(X - 2, Y-4),
                        new Point(X - 4, Y-2),
                        new Point(X - 4, Y-2),
                        new Point(3, Y-2),
                        new Point(3, Y-2),
                        new Point(1, Y-4),
                        new Point(1, Y-4),
                        new Point(1, 3),
                        new Point(1, 3),
                        new Point(3, 1),
                    };
            }
            p.AddLines(pts);
            return p;
        }

        protected override void OnClick(EventArgs e)
        {
            Focus();
            this.ClearError();
            base.OnClick(e);
        }

        /// <summary>
        /// Pressed is true only for a click on the button while the pop-up is closed, so a second
        /// click on the button closes it. A click on the text also closes the pop-up and then
        /// selects the group under the pointer.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                bool _inButtonArea = this._buttonRectangle.Contains(e.X, e.Y);
                this.Pressed = (_inButtonArea && !this.DroppedDown);
                this.Invalidate(this._buttonRectangle);
                this.DroppedDown = Pressed;
                if ((!this._droppedDown) && (!_inButtonArea))
                {
                    SelectWithMouse(e.X);
                    FindSelection();
                    base.OnMouseDown(e);
                    this.Invalidate();
                }
                Focus();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            this.Pressed = false;
            this.Invalidate(this._buttonRectangle);
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Arrow keys are claimed as input so they reach OnKeyDown instead of moving focus to
        /// another control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        /// <summary>
        /// Only numeric characters edit the date; the code subtracts 48 ('0') from each to get its
        /// digit value.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            bool _onlyNumbers = false;
            if (Char.IsNumber(e.KeyChar))
            {
                int _corrChar = e.KeyChar - 48;
                int _pos;

                switch (this._currentType)
                {
                    case DataType.Day:

                        // The digit is appended when the result still fits the month and no group
                        // was just selected. Example: day 1 in March, typing 5 gives 15; day 3,
                        // typing 5 gives 35 > 31, so the day becomes 5.
                        if ((this.Value.Day * 10 + _corrChar <= System.DateTime.DaysInMonth(this.Value.Year, this.Value.Month)) && !justChanged)
                            _pos = this.Value.Day * 10 + _corrChar;
                        else
                            _pos = _corrChar;
                        // A result of zero is ignored, so typing 0 into an empty day or month
                        // changes nothing.
                        if (_pos > 0)
                            this.Value = new DateTime(this.Value.Year, this.Value.Month, _pos);
                        break;

                    case DataType.Month:

                        if ((this.Value.Month * 10 + _corrChar <= 12) && !justChanged)
                            _pos = this.Value.Month * 10 + _corrChar;
                        else
                            _pos = _corrChar;
                        if (_pos > 0)
                        {
                            // The day is clamped when the new month is shorter, e.g. 31 January
                            // typed to month 2 becomes the last day of February.
                            if (this.Value.Day <= System.DateTime.DaysInMonth(this.Value.Year, _pos))
                                this.Value = new DateTime(this.Value.Year, _pos, this.Value.Day);
                            else
                                this.Value = new DateTime(this.Value.Year, _pos, System.DateTime.DaysInMonth(this.Value.Year, _pos));
                        }
                        break;

                    case DataType.Year:

                        // NewYear starts at -1, so -1*10+d is negative and the first digit starts
                        // a fresh year. A number that would pass 9999 also restarts with the
                        // digit.
                        if ((this.NewYear * 10 + _corrChar <= 9999) && (this.NewYear * 10 + _corrChar >= 0) && !justChanged)
                            _pos = this.NewYear * 10 + _corrChar;
                        else
                            _pos = _corrChar;
                        if (_pos > 0)
                        {
                            this.NewYear = _pos;
                            int chars = this.NewYear.ToString().Length;
                            // A year is built only at four digits; a date outside MinDate..MaxDate
                            // discards the typed digits instead of being clamped.
                            if (chars == 4)
                            {
                                DateTime newDate = new DateTime(this.NewYear, this.Value.Month, Math.Min(this.Value.Day, DateTime.DaysInMonth(this.NewYear, this.Value.Month)));
                                if (newDate > this.MaxDate || newDate < this.MinDate)
                                {
                                    this.NewYear = -1;
                                }
                                else
                                {
                                    this.Value = newDate;
                                }
                            }
                            // Shifts the highlight into the year group by the number of digits
                            // still missing. Example: after "20", Move is 2, so the highlight
                            // starts on the typed digits that Text shows right-aligned.
                            FindSelection(4 - chars);
                        }
                        break;
                }
                justChanged = false;
                base.OnKeyPress(e);
            }
            // _onlyNumbers stays false, so every character, digit or not, ends up marked handled.
            e.Handled = !_onlyNumbers;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                    // Left and Right move between groups 0..maxGroup and stop at the ends.
                    if (this.selectedGroup > 0)
                        this.SelectedGroup = this.selectedGroup - 1;
                    break;
                case Keys.Right:
                    if (this.selectedGroup < this.maxGroup)
                        this.SelectedGroup++;
                    break;
                case Keys.Up:
                    switch (this._currentType)
                    {
                        case DataType.Day:
                            // Day and month wrap inside their own field without carrying: day 31
                            // goes to 1 in the same month, and month 12 goes to 1 in the same
                            // year.
                            if (Value.Day < DateTime.DaysInMonth(Value.Year, Value.Month))
                            {
                                this.Value = this.Value.AddDays(1);
                            }
                            else
                            {
                                Value = new DateTime(Value.Year, Value.Month, 1);
                            }
                            break;
                        case DataType.Month:
                            if (this.Value.Month < 12)
                            {
                                // AddMonths keeps the day inside the new month, e.g. 31 January
                                // plus one month gives the last day of February.
                                this.Value = this.Value.AddMonths(1);
                            }
                            else
                            {
                                Value = new DateTime(Value.Year, 1, Value.Day);
                            }
                            break;
                        case DataType.Year:
                            // AddYears turns 29 February into 28 February in a non-leap year;
                            // MaxDate and MinDate still clamp through Value.
                            Value = this.Value.AddYears(1);
                            break;
                        default:
                            break;
                    }
                    e.Handled = true;
                    break;
                case Keys.Down:
                    switch (this._currentType)
                    {
                        case DataType.Day:
                            if (this.Value.Day > 1)
                            {
                                this.Value = this.Value.AddDays(-1);
                            }
                            else
                            {
                                Value = new DateTime(Value.Year, Value.Month, DateTime.DaysInMonth(Value.Year, Value.Month));
                            }
                            break;
                        case DataType.Month:
                            if (this.Value.Month > 1)
                            {
                                this.Value = this.Value.AddMonths(-1);
                            }
                            else
                            {
                                Value = new DateTime(Value.Year, 12, Value.Day);
                            }
                            break;
                        case DataType.Year:
                            this.Value = this.Value.AddYears(-1);
                            break;
                    }
                    e.Handled = true;
                    break;
                case Keys.Delete:
                    if (this.IsNullable)
                    {
                        // Value is assigned first because its setter forces IsNull back to false;
                        // setting IsNull afterwards leaves the control null with Today stored
                        // underneath.
                        this.Value = DateTime.Today;
                        this.IsNull = true;
                        this.Format = NullValueString;
                    }
                    break;
            }
            base.OnKeyDown(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // Every resize forces the height back to 20 pixels, the height the painting code is
            // laid out for.
            this.Height = 20;
            base.OnResize(e);
        }

        private void DrawText(Graphics g)
        {
            // The pieces are cut from the whole text, as the unselected text is drawn: cut from the
            // shortened text they ran past its end when the control is narrower than the text.
            string visibleText = this.Text;
            StringFormat stringFormat = new StringFormat();
            stringFormat.FormatFlags = StringFormatFlags.LineLimit;
            stringFormat.Trimming = StringTrimming.EllipsisCharacter;
            // The selection is drawn only while focused. Its left edge is the measured width of
            // the text before it plus 4, and the text is drawn in three pieces: before, selected
            // (highlight colours) and after.
            if (this.SelectionLength > 0 && this.Focused)
            {
                float selectionStart, selectionEnd;
                Size Selected = GetTextSize(g, visibleText.Substring(0, this.SelectionStart), this.Font, this.Size);
                selectionStart = Selected.Width + 4;

                selectionEnd = GetTextSize(g, visibleText.Substring(0, this.SelectionStart + SelectionLength), this.Font, this.Size).Width + 4;

                g.FillRectangle(new SolidBrush(SystemColors.Highlight), selectionStart, 3, selectionEnd - selectionStart + 1, this.Font.Height);
                g.DrawString(visibleText.Substring(0, this.SelectionStart), this.Font, new SolidBrush(this.TextColor), 2, 3);
                g.DrawString(visibleText.Substring(this.SelectionStart, this.SelectionLength), this.Font, SystemBrushes.HighlightText, selectionStart - 2, 3);
                g.DrawString(visibleText.Substring(this.SelectionStart + this.SelectionLength, visibleText.Length - (this.SelectionStart + this.SelectionLength)), this.Font, new SolidBrush(this.TextColor), selectionEnd - 2, 3);
            }
            else
                g.DrawString(this.Text, this.Font, (this.Enabled ? new SolidBrush(this.TextColor) : SystemBrushes.GrayText), 2, 3);

            // The "!" is centred in the right-hand badge strip at Width-10, vertically around y 9.
            if (this.Error)
            {
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;

                Font semiBold = new Font("Arial Black", 10);
                g.DrawString("!", semiBold, Brushes.WhiteSmoke, Width - 10, 9, stringFormat);
            }
        }

        /// <summary>
        /// Estimates how many characters fit in proportion to the width, then refines that at the
        /// control's right edge. Example: 10 characters measuring 120 pixels in an 84-pixel control
        /// start from 10*80/120 = 6.
        /// </summary>
        private string DecideVisibleText(Graphics g)
        {
            int width = GetTextSize(g, this.Text, this.Font, this.Size).Width + 4;
            if (width > (this.Width - 4))
            {
                int visibleChars = this.SearchPointedChar((this.Text.Length * (this.Width - 4)) / width, this.Width);
                return this.Text.Substring(0, visibleChars);
            }
            return this.Text;
        }

        /// <summary>
        /// One-pixel outline inset by one pixel with diagonal corners; focused, normal and disabled
        /// states use different pen colours.
        /// </summary>
        private void DrawInnerBorder(PaintEventArgs e)
        {
            int _x = Width;
            int _y = Height;
            Pen myPen;
            if (this.Enabled)
            {
                myPen = Focused ? new Pen(_focusedBorderColor) : new Pen(this.BorderColor);
            }
            else
            {
                myPen = new Pen(Color.FromArgb(112, 118, 103));
            }
            e.Graphics.DrawLine(myPen, 3, 1, _x - 4, 1);
            e.Graphics.DrawLine(myPen, 3, _y - 2, _x - 4, _y - 2);
            e.Graphics.DrawLine(myPen, 1, 3, 1, _y - 4);
            e.Graphics.DrawLine(myPen, _x - 2, 3, _x - 2, _y - 4);
            e.Graphics.DrawLine(myPen, 3, 1, 1, 3);
            e.Graphics.DrawLine(myPen, _x - 4, 1, _x - 2, 3);
            e.Graphics.DrawLine(myPen, 3, _y - 2, 1, _y - 4);
            e.Graphics.DrawLine(myPen, _x - 4, _y - 2, _x - 2, _y - 4);
            myPen.Dispose();
        }

        /// <summary>
        /// Outermost ring with a vertical gradient from transparent to translucent white, so the
        /// edge lightens towards the bottom.
        /// </summary>
        private void DrawOuterBorder(PaintEventArgs e)
        {
            int _x = Width;
            int _y = Height;
            Brush gradientBrush = new LinearGradientBrush(ClientRectangle, Color.Transparent, Color.FromArgb(80, Color.White), 90f);
            Pen outer = new Pen(gradientBrush);
            e.Graphics.DrawLine(outer, 2, 0, 0, 2);
            e.Graphics.DrawLine(outer, 2, 1, 1, 2);
            e.Graphics.DrawLine(outer, _x - 3, 0, _x - 1, 2);
            e.Graphics.DrawLine(outer, _x - 3, 1, _x - 2, 2);
            e.Graphics.DrawLine(outer, 2, _y - 1, 0, _y - 3);
            e.Graphics.DrawLine(outer, 3, _y - 1, 0, _y - 4);
            e.Graphics.DrawLine(outer, _x - 3, _y - 1, _x - 1, _y - 3);
            e.Graphics.DrawLine(outer, _x - 3, _y - 2, _x - 2, _y - 3);

            e.Graphics.DrawLine(outer, 2, 0, _x - 3, 0);
            e.Graphics.DrawLine(outer, 4, _y - 1, _x - 4, _y - 1);
            e.Graphics.DrawLine(outer, 0, 2, 0, _y - 5);
            e.Graphics.DrawLine(outer, _x - 1, 2, _x - 1, _y - 4);
            outer.Dispose();
            gradientBrush.Dispose();
        }

        /// <summary>
        /// Clips the control to an eight-point outline with cut corners that matches the drawn
        /// borders.
        /// </summary>
        private void CreateRegion()
        {
            int _x = Width;
            int _y = Height;
            Point[] Region = { new Point(2, 0), new Point(0, 2), new Point(0, _y - 3), new Point(3, _y), new Point(_x - 3, _y), new Point(_x, _y - 3), new Point(_x, 2), new Point(_x - 2, 0) };
            GraphicsPath Clippings = new GraphicsPath();
            Clippings.AddLines(Region);
            // libgdiplus (Mono) makes an empty region from an open figure; GDI+ closes it.
            Clippings.CloseFigure();
            this.Region = new Region(Clippings);
        }

        /// <summary>
        /// Records the hit rectangle one pixel taller than drawn, then turns width and height into
        /// right and bottom coordinates for the outline, gradient fill and down arrow. A pressed
        /// button adds three inset shadow rings of falling opacity.
        /// </summary>
        private void PaintButton(Graphics g, int x, int y, int width, int height)
        {
            this._buttonRectangle = new Rectangle(x, y, width, height + 1);
            width += x;
            height += y;
            Point[] Square = {	new Point(x+1,y),
									new Point(x,y+1),
									new Point(x,height-1),
									new Point(x+1,height),
									new Point(width-2,height),
									new Point(width-1,height-1),
									new Point(width-1,y+1),
									new Point(width-2,y),
									new Point(x+1,y)};
            GraphicsPath p = new GraphicsPath();
            p.AddLines(Square);

            Pen mypen = new Pen(Color.FromArgb(183, 202, 245));
            g.DrawPath(mypen, p);
            mypen.Dispose();

            Brush brush;
            brush = new LinearGradientBrush(new Rectangle(x + 2, y + 2, width - x - 4, height - 6),
                Color.FromArgb(225, 234, 254), Color.FromArgb(182, 206, 245), 90f);
            g.FillRectangle(brush, x + 2, y + 2, width - x - 4, height - 6);
            brush.Dispose();

            brush = new SolidBrush(Color.FromArgb(77, 97, 132));
            g.FillPolygon(brush, new Point[] { new Point(x + 4, y + 6), new Point(x + 7, y + 10), new Point(x + 11, y + 6) });
            brush.Dispose();

            if (this.Pressed)
            {
                mypen = new Pen(Color.FromArgb(80, 0, 0, 0));
                g.DrawLine(mypen, new Point(x, y + 1), new Point(x, height - 1));
                g.DrawLine(mypen, new Point(x + 1, height), new Point(width - 2, height));
                g.DrawLine(mypen, new Point(width - 1, height - 1), new Point(width - 1, y + 1));
                g.DrawLine(mypen, new Point(width - 2, y), new Point(x + 1, y));
                mypen.Dispose();

                mypen = new Pen(Color.FromArgb(45, 0, 0, 0));
                g.DrawLine(mypen, new Point(x + 1, y), new Point(x + 1, height));
                g.DrawLine(mypen, new Point(x, height - 1), new Point(width - 1, height - 1));
                g.DrawLine(mypen, new Point(width - 2, height), new Point(width - 2, y));
                g.DrawLine(mypen, new Point(width - 1, y + 1), new Point(x, y + 1));
                mypen.Dispose();

                mypen = new Pen(Color.FromArgb(15, 0, 0, 0));
                g.DrawLine(mypen, new Point(x + 2, y), new Point(x + 2, height));
                g.DrawLine(mypen, new Point(x, height - 2), new Point(width - 1, height - 2));
                g.DrawLine(mypen, new Point(width - 3, height), new Point(width - 3, y));
                g.DrawLine(mypen, new Point(width - 1, y + 2), new Point(x, y + 2));
                mypen.Dispose();
            }
        }

        /// <summary>
        /// Creates a new tooltip bound to this control with the message and turns on the error
        /// badge, which replaces the drop-down button until the error is cleared.
        /// </summary>
        public void SetError(string message)
        {
            this.error = new ToolTip();
            this.error.AutoPopDelay = 0;
            this.error.InitialDelay = 250;
            this.error.ReshowDelay = 250;
            this.error.ShowAlways = true;
            this.error.SetToolTip(this, message);
            this.Error = true;
        }

        /// <summary>
        /// The tooltip is disposed only while in error state; the Value setter, OnEnter and OnClick
        /// call this, so any value change or focus removes the error.
        /// </summary>
        public void ClearError()
        {
            if (this.Error)
            {
                this.error.Dispose();
            }
            this.Error = false;
        }

        /// <summary>
        /// Maps the caret to a group. On a mask character whose left neighbour is editable, the
        /// group to the left is chosen, e.g. the '/' at index 2 of "dd/MM/yyyy" selects the day.
        /// Between two mask characters the current group is kept, and on an editable character that
        /// character's group is chosen.
        /// </summary>
        protected void FindSelection()
        {
            if (this._formatTemplate.IsMask(this.SelectionStart))
            {
                if (this._formatTemplate.IsMask(this.SelectionStart - 1))
                {
                    this.SelectionStart = this._formatTemplate.FindStart(this.SelectedGroup);
                    this.SelectionLength = this._formatTemplate.FindLength(this.SelectionStart, this.SelectedGroup);
                }
                else
                {
                    this.SelectedGroup = this._formatTemplate.SelectedGroup(this.SelectionStart - 1);
                }
            }
            else
            {
                this.SelectedGroup = this._formatTemplate.SelectedGroup(this.SelectionStart);
            }
            this.Invalidate();
        }

        /// <summary>
        /// Offsets the start inside the current group and recomputes the length from there, so the
        /// highlight covers only the tail of the group.
        /// </summary>
        protected void FindSelection(int Move)
        {
            this.SelectionStart = this._formatTemplate.FindStart(this.SelectedGroup) + Move;
            this.SelectionLength = this._formatTemplate.FindLength(this.SelectionStart, this.SelectedGroup);
            this.Invalidate();
        }

        /// <summary>
        /// Walks from the estimated index x right or left, measuring growing or shrinking prefixes
        /// until the pointer crosses a character boundary; the +4 and +3 allow for the text being
        /// drawn at x=2. The result lies between 0 and Text.Length.
        /// </summary>
        private int SearchPointedChar(int x, int MouseCursor)
        {
            string Test = this.Text.Substring(0, x);
            int here;
            if (MouseCursor > (GetTextSize(CreateGraphics(), Test, this.Font, this.Size).Width + 4))
            {
                for (here = x + 1; here < Text.Length; here++)
                {
                    Test = this.Text.Substring(0, here);
                    if (MouseCursor <= (GetTextSize(CreateGraphics(), Test, this.Font, this.Size).Width + 3))
                    {
                        return here - 1;
                    }
                }
                return Text.Length;
            }
            else
            {
                for (here = x - 1; here >= 0; here--)
                {
                    Test = Text.Substring(0, here);
                    if (MouseCursor >= (GetTextSize(CreateGraphics(), Test, this.Font, this.Size).Width + 3))
                    {
                        return here + 1;
                    }
                }
            }
            return 0;
        }

        private void FindEditableText(string format)
        {
            // Double quotes are treated like single quotes. The quote characters themselves add no
            // template entry, because they do not appear in the rendered text, which keeps
            // positions aligned.
            string TestFormat = format.Replace('"', '\'');
            bool insideMask = false;
            int group = -1;
            DataType currentGroup = DataType.MaskChar;
            this._formatTemplate.Clear();
            for (int i = 0; i < TestFormat.Length; i++)
            {
                if (TestFormat[i] == '\'')
                {
                    insideMask = !insideMask;
                    continue;
                }
                if (insideMask || this.IsTemplateChar(TestFormat[i]))
                {
                    this._formatTemplate.Add(DataType.MaskChar);
                    continue;
                }
                switch (TestFormat[i])
                {
                    case 'd':
                        // A group number is taken only when the letter type changes, so "dd" is
                        // one group and "dd/MM" gives groups 0 and 1.
                        if (currentGroup != DataType.Day)
                            group++;
                        this._formatTemplate.Add(DataType.Day, group);
                        currentGroup = DataType.Day;
                        continue;
                    case 'M':
                        if (currentGroup != DataType.Month)
                            group++;
                        this._formatTemplate.Add(DataType.Month, group);
                        currentGroup = DataType.Month;
                        continue;
                    case 'y':
                        if (currentGroup != DataType.Year)
                            group++;
                        this._formatTemplate.Add(DataType.Year, group);
                        currentGroup = DataType.Year;
                        continue;
                    default:
                        continue;
                }
            }
            this.maxGroup = group;
            // The extra trailing mask entry makes the position just past the end read as fixed, so
            // FindSelection there picks the last group.
            this._formatTemplate.Add(DataType.MaskChar);
            // Reselects the first group, which also resets the selection to fit the new format.
            this.SelectedGroup = 0;
        }

        /// <summary>
        /// Returns true for every character other than d, M and y, marking it as a fixed template
        /// position.
        /// </summary>
        protected bool IsTemplateChar(char chr)
        {
            for (int i = 0; i < InputChars.Length; i++)
            {
                if (chr == InputChars[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the pop-up without setting _droppedDown; only DroppedDown keeps that flag and the
        /// pop-up in step.
        /// </summary>
        public void ShowDropDown()
        {
            this.dropDown.Show(this);
        }

        protected virtual void HideDropDown()
        {
            this.dropDown.Hide();
        }

        /// <summary>
        /// Empty text returns Size.Empty without measuring. Trailing spaces are measured, so the
        /// padding of a partial year counts toward the width.
        /// </summary>
        protected Size GetTextSize(Graphics graphics, string text, Font font, Size size)
        {
            if (text.Length == 0)
                return Size.Empty;
            StringFormat stringFormat = new StringFormat();
            stringFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces;
            RectangleF sizeFinder = new RectangleF(0, 0, size.Width, size.Height);
            CharacterRange[] characters = { new CharacterRange(0, text.Length) };
            Region[] regions = new Region[1];
            stringFormat.SetMeasurableCharacterRanges(characters);
            regions = graphics.MeasureCharacterRanges(text, font, sizeFinder, stringFormat);
            Rectangle messureRectangle = Rectangle.Round(regions[0].GetBounds(graphics));
            return new Size(messureRectangle.Width, messureRectangle.Height);
        }

        /// <summary>
        /// Clicks past the text select the end and clicks left of 4 pixels the start; otherwise the
        /// pointer's share of the width gives the first guess. Example: click at 42 on an 84-pixel
        /// text of 10 characters gives p 50 and an estimate of index 5, which SearchPointedChar
        /// then refines.
        /// </summary>
        private void SelectWithMouse(int Point)
        {
            int width = GetTextSize(this.CreateGraphics(), this.Text, this.Font, this.Size).Width + 4;
            if (Point >= width)
            {
                this.SelectionStart = this.Text.Length;
                return;
            }
            if (Point < 4)
            {
                this.SelectionStart = 0;
                return;
            }
            int p = (Point * 100) / width;
            this.SelectionStart = this.SearchPointedChar((Text.Length * p) / 100, Point);
        }

        #endregion
    }
}
