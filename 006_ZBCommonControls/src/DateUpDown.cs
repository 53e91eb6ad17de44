/*
 * Shows a time span as formatted text in a custom-painted box with a spin-button image at the
 * right, and lets the user edit its hour, minute and second parts with the keyboard, the mouse or
 * the buttons. FindEditableText turns the active format into _formatTemplate, one entry per output
 * character tagged with a type and group number. SelectionStart, SelectionLength and SelectedGroup
 * read that template to choose the highlighted group and currentType. Arrow keys, typed digits and
 * button clicks change Value through DateUp, DateDown or OnKeyPress; the Value setter raises
 * ValueChanged, clears any error and repaints. When IsNullable is set, Delete or IsNull swaps the
 * displayed format for NullValueString and rebuilds the template.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZBCommonControls.Properties;
using Utils;

namespace ZBCommonControls
{
    /// <summary>
    /// Represents a Windows DataTimePicker control without calendar.
    /// </summary>
    public class DateUpDown : ToolTipControl
    {
        /// <summary>
        /// The four states in which the <see cref="DateUpDown"/> button can be found.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Normal and Highlighted follow the mouse over the button rectangle in OnMouseMove; Up
            /// and Down are set in OnMouseDown by which half was pressed and last until OnMouseUp.
            /// </summary>
            Normal,
            Highlighted,
            Up,
            Down
        }

        #region "~ Private Fields"

        /// <summary>
        /// Used by DrawInnerBorder only while the control is enabled and focused.
        /// </summary>
        private Color _FocusedBorderColor = Color.Orange;
        private Color _BorderColor = Color.Black;
        /// <summary>
        /// Read only when Border is None and no error is shown; the Fixed3D fill is always white or
        /// white smoke.
        /// </summary>
        private Color _BackColor = Color.White;
        /// <summary>
        /// Shared by the ForeColor and TextColor properties.
        /// </summary>
        private Color _foreColor = Color.Black;
        private BorderStyle _Border = BorderStyle.Fixed3D;
        /// <summary>
        /// The format currently on display: NotNullFormat normally, NullValueString while IsNull is
        /// true. FindEditableText builds the template from it.
        /// </summary>
        private string _format = "hh:mm:ss";
        /// <summary>
        /// Text builds the value string from this field, not from _format, so the hour replacement
        /// below always applies to the non-null format.
        /// </summary>
        private string _notNullFormat = "hh:mm:ss";
        /// <summary>
        /// One entry per displayed character plus a trailing mask entry; rebuilt on every format
        /// change.
        /// </summary>
        private InputTemplate _formatTemplate = new InputTemplate();
        private TimeSpan _value;
        /// <summary>
        /// Spin-button area: its size is fixed at 14 x 14 in the constructor, and OnResize puts it
        /// 17 px from the right edge and 3 px from the top.
        /// </summary>
        private RectangleF buttons;
        private State ButtonState;
        /// <summary>
        /// Only these lowercase letters become editable groups in FindEditableText; any other
        /// format character, and anything inside quotes, is added as a MaskChar position.
        /// </summary>
        private string InputChars = "hms";
        /// <summary>
        /// defaultType is used when the caret sits on a literal character; currentType is the type
        /// under SelectionStart and decides what Up, Down and typed digits change.
        /// </summary>
        private DataType defaultType = DataType.Hour,currentType;
        /// <summary>
        /// Passed to Format while null, so any h, m or s letters in it are also turned into groups
        /// by FindEditableText.
        /// </summary>
        private string _nullValueString;
        private int _selectionLength,_selectionStart;
        /// <summary>
        /// Set from NotNullFormat by checking for an 's'; read only through the private Seconds
        /// property.
        /// </summary>
        private bool _seconds;
        private bool _isNullable;
        private bool _isNull;
        /// <summary>
        /// When true and the control is disabled, DrawText returns before drawing anything.
        /// </summary>
        private bool _hideWhenDisabled = false;
        /// <summary>
        /// maxHours is set by NotNullFormat: 1000 for "hhh" formats, otherwise 24, as for the
        /// default "hh:mm:ss" (at 0 an hour took one digit and every step went back to 0).
        /// </summary>
        private int maxGroup=-1,maxHours=24;
        /// <summary>
        /// Stays -1 until FindEditableText first runs; OnKeyDown keeps it between 0 and maxGroup.
        /// </summary>
        private int selectedGroup = -1;
        /// <summary>
        /// While true, OnPaintBackground draws a yellow strip at the right and OnPaint draws "!"
        /// there instead of the button image.
        /// </summary>
        private bool _error;
        //Tooltip with the error message
        private ToolTip _errorMessage = null;

        #endregion

        #region "~ Events & Delegates"

        /// <summary>
        /// Occurs when <see cref="DateUpDown"/> Value has changed.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Occurs when <see cref="DateUpDown"/> IsNull property has changed.
        /// </summary>
        public event EventHandler IsNullChanged;

        #endregion

        #region "~ Contructors"

        /// <summary>
        /// Creates and initialize a new instance of <see cref="DateUpDown"/>.
        /// </summary>
        public DateUpDown()
        {
            // Clears a pending error whenever Enabled changes.
            EnabledChanged+=new EventHandler(DateUpDown_EnabledChanged);
            // Styles
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true); //Apperently not needed since we're using double buffering.. But it doesn't do any harm!
            // Drawing depends on Width and Height, so ResizeRedraw repaints on every resize and
            // double buffering hides the full redraw.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.Selectable, true);
            // Needed before the next assignment: WinForms throws when BackColor is set to
            // Transparent without this style.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.Opaque, false);

            // Lets base.OnPaintBackground show the parent behind the control; the control's own
            // colour lives in _BackColor.
            base.BackColor = Color.Transparent;

            // Buttons
            buttons = new RectangleF();
            // Only the size is set here; the location is set in OnResize once Width is known.
            buttons.Size = new Size(14, 14);

            //Value used to initialize the format template and filter input keys
            Value = DateTime.Now.TimeOfDay;
            // Builds the template for the default "hh:mm:ss" format and selects the initial group.
            FindEditableText(_format);
        }
        private void DateUpDown_EnabledChanged(object sender,EventArgs e)
        {
            // EnabledChanged is also raised from OnEnabledChanged through base, so this runs on
            // every enable or disable.
            ClearError();
        }

        /// <summary>
        /// Display the ! sign on the <see cref="DateUpDown"/> in order to signalize an error.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Error
        {
            get { return _error; }
            set
            {
                // The setter repaints at once so the "!" mark and yellow strip appear or vanish
                // with the flag.
                _error = value;
                this.Invalidate();
            }
        }

        #endregion

        #region "~ Public Properties"

        public BorderStyle Border
        {
            get { return _Border; }
            set
            {
                // FixedSingle is turned into Fixed3D, so Border only ever holds None or Fixed3D;
                // with None, OnPaint draws no border and OnPaintBackground fills the whole
                // rectangle.
                if (value == BorderStyle.FixedSingle) // Not implemented
                    _Border = BorderStyle.Fixed3D;
                else
                    _Border = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the focused border of the <see cref="DateUpDown"/>.
        /// </summary>
        public virtual Color FocusedBorderColor
        {
            get { return _FocusedBorderColor; }
            set
            {
                _FocusedBorderColor = value;
                this.Invalidate();
            }
        }
        

        /// <summary>
        /// Gets or sets the color of the border of the <see cref="DateUpDown"/>.
        /// </summary>
        public virtual Color BorderColor
        {
            get { return _BorderColor; }
            set
            {
                _BorderColor = value;
                this.Invalidate(new Rectangle(this.Width - 10, this.Height - 10, this.Width, this.Height));
            }
        }

        /// <summary>
        /// Declared without override, so it hides Control.BackColor: code holding this as a Control
        /// reads and writes the base value, which the constructor sets to Transparent.
        /// </summary>
        public Color BackColor
        {
            get { return _BackColor; }
            set
            {
                _BackColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the default DataType of the DateUpDown control.
        /// </summary>
        /// <remarks>
        /// DataType.MaskChar will be ignored.
        /// </remarks>
        public DataType DefaultDataType
        {
            // Also used when set to MaskChar: OnKeyPress then falls to its default branch and
            // edits hours, and FindEditableText finds no match and selects group 0.
            get { return defaultType; }
            set { defaultType = value; }
        }


        /// <summary>
        /// Not avaible in DateUpDown control.
        /// If you want to set the foreColor of this control you should use the TextColor property.
        /// </summary>
        [Obsolete("This property has been subbed by the TextColor property", true)]
        [Browsable(false)]
        public override Color ForeColor
        {
            // Marked obsolete with error set to true, so code that uses it does not compile; the
            // designer still sees it through reflection.
            get { return _foreColor; }
            set
            {
                _foreColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the Text Color of the DateUpDown
        /// </summary>
        [DefaultValue(typeof(Color), "Black")]
        public Color TextColor
        {
            // An Empty colour falls back to black so the text is never drawn invisible.
            get { if (_foreColor == Color.Empty) return Color.Black; else return _foreColor; }
            set
            {
                _foreColor = value;
                this.Invalidate();
            }
        }


        public override bool Focused
        {
            get
            {
                return base.Focused;
            }
        }

        /// <summary>
        /// Gets if the Format property has Second group format.
        /// </summary>
        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private bool Seconds
        {
            get { return _seconds; }
        }

        /// <summary>
        /// Gets or sets if the <see cref="DateUpDown"/> has a null value.
        /// </summary>
        public bool IsNull
        {
            get { return _isNull; }
            set
            {
                // Nothing happens when the state does not change, or when asked to become null
                // while IsNullable is false.
                if (_isNull != value && (!value || IsNullable))
                {
                    // Value is reset before _isNull is set: the Value setter turns IsNull back to
                    // false when it is already true, which would undo this change.
                    if (value && IsNullable)
                        Value = new TimeSpan(0);
                    // Setting the format rebuilds the template, so the selection and currentType
                    // follow the new text.
                    _isNull = value && IsNullable;
                    if (_isNull)
                        Format = _nullValueString;
                    else
                        Format = _notNullFormat;
                    ClearError();
                    // Raised after Format has changed, so handlers already see the new Text.
                    if (IsNullChanged != null)
                        IsNullChanged(this, new EventArgs());
                }
            }
        }

        [Browsable(true)]
        public bool HideWhenDisabled
        {
            get { return _hideWhenDisabled; }
            // No repaint is requested, so a change shows on the next paint.
            set { if (_hideWhenDisabled != value) _hideWhenDisabled = value; }
        }

        /// <summary>
        /// Gets or sets if the <see cref="DateUpDown"/> can has a null value.
        /// </summary>
        public bool IsNullable
        {
            get { return _isNullable; }
            set
            {
                // Turning this off while IsNull is true leaves the control null until IsNull or
                // Value is set.
                _isNullable = value;
            }
        }

        /// <summary>
        /// Gets or sets the time of the <see cref="DateUpDown"/>. 
        /// </summary>
        public TimeSpan Value
        {
            get { return _value; }
            set
            {
                // ValueChanged and ClearError run only for a different value; assigning the same
                // value still leaves the null state and repaints.
                if (_value != value)
                {
                    _value = value;
                    if (ValueChanged != null)
                        ValueChanged(this, new EventArgs());
                    ClearError();
                    
                }
               // Any assignment, equal or not, makes the control non-null, so DateUp, DateDown and
               // typed digits all leave the null state.
               if (IsNull)
                    IsNull = false;
               Invalidate();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        public override string Text
        {
            get
            {
                if (IsNull == false)
                {
                    string format;
                    // Total hours, so a span over one day is shown as, for example, 26 instead of
                    // 2.
                    int hour = Value.Days * 24 + Value.Hours;
                    // "hhh" is tested first because "hh" is part of it; 26 h 5 min under "hhh:mm"
                    // becomes the format "026:mm", since digits in a custom DateTime format are
                    // copied unchanged.
                    if (_notNullFormat.Contains("hhh"))
                        format = _notNullFormat.Replace("hhh", hour.ToString().PadLeft(3, '0'));
                    else if (_notNullFormat.Contains("hh"))
                        format = _notNullFormat.Replace("hh", hour.ToString().PadLeft(2, '0'));
                    else
                        format = _notNullFormat;
                    // Only the remaining specifiers, such as mm and ss, are filled from the
                    // DateTime that Conversor.MergeDateTime returns.
                    return Conversor.MergeDateTime(DateTime.Now, Value).ToString(format);
                }
                else
                    if (Format == null) return string.Empty; else return Format;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        private string Format
        {
            get { return _format; }
            set
            {
                // The template is rebuilt only on a real change; re-assigning the same string does
                // not reset the selection.
                if (_format != value)
                {
                    _format = value;
                    FindEditableText(value);
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the format to used when the control is display a not null value.
        /// </summary>
        /// <remarks>Use only with format present in DateTime.ToString()</remarks>
        [Localizable(true)]
        public string NotNullFormat
        {
            get { return _notNullFormat; }
            set
            {
                // While null, the new format is stored but shown only when IsNull returns to
                // false.
                _notNullFormat = value;
                if (!IsNull) Format = value;
                _seconds = (value.IndexOf('s') != -1);
                // "hhh" allows hours 0 to 999, which fit the three digits padded in Text;
                // otherwise hours run 0 to 23 through the spin buttons.
                if (value.StartsWith("hhh"))
                    maxHours = 1000;
                else maxHours = 24;
            }
        }

        /// <summary>
        /// Gets or sets the string that is displayed when the control is null.
        /// </summary>
        [Localizable(true)]
        public string NullValueString
        {
            get { return _nullValueString; }
            set
            {
                if (_nullValueString != value)
                {
                    _nullValueString = value;
                    if (_isNull) FindEditableText(value);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets a time string in universal terms.
        /// </summary>
        public string ValueString
        {
            get
            {
                // Conversor.TimeToString is reached only for a non-null value.
                if (_isNull) return String.Empty;
                else
                    return Conversor.TimeToString(_value);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        internal int SelectionStart
        {
            get { return _selectionStart; }
            set
            {
                // Clamped to 0..Text.Length; the end position is allowed, which is why
                // FindEditableText adds a trailing mask entry.
                if (value < 0)
                    _selectionStart = 0;
                else if (value > Text.Length)
                    _selectionStart = Text.Length;
                else
                    _selectionStart = value;
                // Every caret move therefore also changes which part Up, Down and typed digits
                // edit.
                currentType = _formatTemplate.SelectedType(SelectionStart);
            }
        }

        [Localizable(false)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal int SelectionLength
        {
            get { return _selectionLength; }
            set
            {
                // Reads _selectionStart, so SelectionStart must be set first; for the text
                // "07:05:09" with start 6, a requested length of 5 becomes 2.
                if (value < 0)
                    _selectionLength = 0;
                else if (value + _selectionStart > Text.Length)
                    _selectionLength = Text.Length - _selectionStart;
                else
                    _selectionLength = value;
            }
        }

        protected InputTemplate FormatTemplate
        {
            get { return _formatTemplate; }
            set { _formatTemplate = value; }
        }

        protected int SelectedGroup
        {
            get { return selectedGroup; }
            set
            {
                // Start is set before length because the length is clamped against the new start;
                // the repaint shows the new highlight.
                selectedGroup = value;
                SelectionStart = _formatTemplate.FindStart(selectedGroup);
                SelectionLength = _formatTemplate.FindLength(SelectionStart, selectedGroup);
                Invalidate();
            }
        }
        #endregion

        #region "~ Internal Methods"

        #region "Overrides"

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Repaints so the focused border colour and the selection highlight, both drawn only
            // while focused, are removed.
            Invalidate(this.ClientRectangle);
        }
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            this.Invalidate();
            // Focus entering the control removes any error mark and its tooltip.
            ClearError();            
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only Normal moves to Highlighted, so a pressed Up or Down image stays while the
            // mouse moves until the button is released.
            if (buttons.Contains(e.Location))
            {
                if (ButtonState == State.Normal)
                {
                    ButtonState = State.Highlighted;
                    Invalidate();
                }
                Cursor = Cursors.Hand;
            }
            else
            {
                Cursor = Cursors.IBeam;
                if (ButtonState == State.Highlighted)
                {
                    ButtonState = State.Normal;
                    Invalidate();
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Highlighted means the mouse is over the buttons, as set by OnMouseMove.
            if (ButtonState == State.Highlighted)
            {
                RectangleF up = buttons;
                // With the button rectangle at y 3 and height 14, clicks from y 3 to below 10
                // count as up, the rest as down.
                up.Height /= 2;  //later on you can draw spin buttons in an easier way...
                if (up.Contains(e.Location))
                {
                    ButtonState = State.Up;
                    DateUp();
                } 
                else
                {
                    ButtonState = State.Down;
                    DateDown();
                }
                // Re-derives the selection after the value change, since the new text can shift
                // group positions.
                FindSelection();
                Invalidate();
            }
            else
            {
                // Maps the click's x position to a character index, then FindSelection snaps the
                // selection to the group there.
                SelectWithMouse(e.X);
                FindSelection();
                base.OnMouseDown(e);
                Invalidate();
            }
            // Clicking a control does not focus it by itself here; Focus is needed so later key
            // presses arrive.
            Focus();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Returns to Highlighted if released over the buttons, else Normal, so the pressed
            // image is not left showing.
            if (ButtonState == State.Down || ButtonState == State.Up)
            {
                if (buttons.Contains(e.Location))
                    ButtonState = State.Highlighted;
                else
                    ButtonState = State.Normal;
                Invalidate();
            }
            base.OnMouseUp(e);
        }
        
        protected override void OnEnabledChanged(EventArgs e)
        {
            // base raises EnabledChanged, whose handler from the constructor clears any error.
            base.OnEnabledChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The 3D border and its white highlight are drawn only for Fixed3D; with None the fill
            // from OnPaintBackground stands alone.
            if (this.Border == BorderStyle.Fixed3D)
            {
                this.DrawInnerBorder(e);
                this.DrawOuterBorder(e);
            }

            Bitmap b;
            switch (ButtonState)
            {
                case State.Normal:
                    b = Resources.Normal;
                    break;
                case State.Highlighted:
                    b = Resources.Highlighted;
                    break;
                case State.Up:
                    b = Resources.Up;
                    break;
                case State.Down:
                    b = Resources.Down;
                    break;
                default:
                    b = Resources.Down;
                    break;
            }

            // Text is drawn before the button image or "!" so these stay on top at the right edge.
            this.DrawText(e.Graphics);
            if (Error)
            {
                StringFormat SF = new StringFormat();
                SF.Alignment = StringAlignment.Center;
                SF.LineAlignment = StringAlignment.Center;
                Font F = new Font("Arial Black", 10);
                // Centred on (Width - 10, 9), inside the yellow strip that OnPaintBackground draws
                // from x - 19 to x - 2.
                e.Graphics.DrawString("!", F, Brushes.WhiteSmoke, this.Width - 10, 9, SF);
            }
            else e.Graphics.DrawImage(b, buttons);

            base.OnPaint(e);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // base paints first; with a transparent base BackColor this shows the parent behind
            // the control before the fills below.
            base.OnPaintBackground(pevent);
            int x = this.Width;
            int y = this.Height;
            if (Error)
            {
                GraphicsPath GP = new GraphicsPath();
                // Outline of the strip on the right, with its right-hand corners cut by 2 px to
                // match the border; the rest of the field keeps the base background.
                Point[] p = {
                                new Point(x - 19,1),new Point(x - 4,1),
                                new Point(x - 4,1),new Point(x - 2,3),
                                new Point(x - 2,3),new Point(x - 2,y - 4),
                                new Point(x - 2,y - 4),new Point(x - 4,y - 2),
                                new Point(x - 4,y - 2),new Point(x - 19,y - 2),
                                new Point(x - 19,y - 2),new Point(x - 19,1)
                            };
                // Vertical gradient from lighter yellow at the top to darker at the bottom, with a
                // dark separator line at x - 20.
                Brush b = new LinearGradientBrush(new Point(x - 19, 1), new Point(x - 19, y - 2), Color.FromArgb(255, 204, 1), Color.FromArgb(175, 139, 1));
                pevent.Graphics.DrawLine(new Pen(Color.FromArgb(151, 121, 0)), new Point(x - 20, y - 2), new Point(x - 20, 1));
                GP.AddLines(p);
                pevent.Graphics.FillPath(b, GP);
            }
            else
                if (Border == BorderStyle.Fixed3D)
                {
                    // Same cut-corner outline as DrawInnerBorder, so the fill stops at the border
                    // line.
                    Point[] p = {
                                    new Point(3,1),new Point(x - 4,1),
                                    new Point(x - 4,1),new Point(x - 2,3),
                                    new Point(x - 2,3),new Point(x - 2,y - 4),
                                    new Point(x - 2,y - 4),new Point(x - 4,y - 2),
                                    new Point(x - 4,y - 2),new Point(3,y - 2),
                                    new Point(3,y - 2),new Point(1,y - 4),
                                    new Point(1,y - 4),new Point(1,3),
                                    new Point(1,3),new Point(3,1)
                                };
                    GraphicsPath GP = new GraphicsPath();
                    GP.AddLines(p);
                    if (this.Enabled) pevent.Graphics.FillPath(Brushes.White, GP);
                    else pevent.Graphics.FillPath(Brushes.WhiteSmoke, GP);
                }
                else
                {
                    if (Enabled) pevent.Graphics.FillRectangle(new SolidBrush(BackColor), new Rectangle(0, 0, Width, Height));
                    else pevent.Graphics.FillRectangle(Brushes.WhiteSmoke, new Rectangle(0, 0, Width, Height));
                }
        }

        /// <summary>
        /// Arrow keys are otherwise taken by the form for focus moves; returning true sends them to
        /// OnKeyDown.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    {
                        return true;
                    }
                default:
                    {
                        return base.IsInputKey(keyData);
                    }
            }
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The clipping region and button position depend on Width and Height, so both are
            // redone on every resize.
            CreateRegion();
            buttons.Location = new PointF(this.Width - 17, 3);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                    // Left and Right move between groups and stop at 0 and maxGroup; with maxGroup
                    // -1, Right never moves.
                    if (selectedGroup > 0) SelectedGroup -= 1; break;
                case Keys.Right:
                    if (selectedGroup < maxGroup) SelectedGroup += 1; break;
                case Keys.Up:
                    DateUp(); break;
                case Keys.Down:
                    DateDown(); break;
                case Keys.Delete:
                    // On a control that cannot be null, Delete does nothing.
                    if (IsNullable)
                    {
                        Format = NullValueString;//Always null input -> NullValueString will be always showed, this block code only will be invoked when needed
                       IsNull = true;
                    }
                    break;
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            bool OnlyDigit = false;
            // Only digits change the value; other characters are still marked handled below and so
            // are not passed on.
            if (char.IsNumber(e.KeyChar))
            {
                // For '0' to '9' this gives 0 to 9.
                long digit = e.KeyChar - 48;
                long ReplaceWith;
                DataType TargetGroup = currentType;
                // On a literal character such as ':' the digit goes to DefaultDataType instead.
                if (TargetGroup == DataType.MaskChar) TargetGroup = defaultType;
                long Hour = _value.Days * 24 + _value.Hours;
                switch (TargetGroup)
                {
                    case DataType.Second:
                        // Shift-and-append: seconds 5 then 3 gives 53; 53 then 7 gives 537, which
                        // is over 59, so it becomes 7 and entry starts again.
                        long Second = (Value.Seconds * 10) + digit;
                        if (Second > 59) Second = digit;
                        Value = new TimeSpan((int)Hour, Value.Minutes, (int)Second);
                        break;
                    case DataType.Minute:
                        long Minute = (Value.Minutes * 10) + digit;
                        if (Minute > 59) Minute = digit;
                        Value = new TimeSpan((int)Hour, (int)Minute, Value.Seconds);
                        break;
                    case DataType.Hour:
                    default:
                        // Base is 10 below 100 hours, 100 from 100 to 199, and so on; with
                        // maxHours 1000, 12 then 5 gives 125, and 125 then 3 gives 12503, over the
                        // limit, so it becomes 3.
                        long Base = (long)Math.Pow(10, (Hour / 100) + 1);
                        if (Hour * Base + digit > maxHours) ReplaceWith = digit;
                        else ReplaceWith = (Hour * Base) + digit;
                        // Hours over 23 roll into Days here, which is why Hour is read back as
                        // Days * 24 + Hours.
                        Value = new TimeSpan((int)ReplaceWith, Value.Minutes, Value.Seconds);
                        break;
                }
                base.OnKeyPress(e);
            }
            // OnlyDigit is never set to true, so every key press is marked handled.
            e.Handled = !OnlyDigit;
        }
        #endregion

        #region "Drawing"

        private void DrawInnerBorder(PaintEventArgs e)
        {
            int width = this.Width;
            int height = this.Height;
            Pen pen;
            // Disabled uses a fixed grey-green; enabled uses FocusedBorderColor while focused,
            // else BorderColor.
            if (Enabled)
                if (this.Focused) pen = new Pen(_FocusedBorderColor);
                else pen = new Pen(BorderColor);
            else
                pen = new Pen(Color.FromArgb(112, 118, 103));

            // Four edges inset 1 px, joined by the short diagonals below into a rectangle with cut
            // corners.
            e.Graphics.DrawLine(pen, 3, 1, width - 4, 1);
            e.Graphics.DrawLine(pen, 3, height - 2, width - 4, height - 2);
            e.Graphics.DrawLine(pen, 1, 3, 1, height - 4);
            e.Graphics.DrawLine(pen, width - 2, 3, width - 2, height - 4);

            e.Graphics.DrawLine(pen, 3, 1, 1, 3);
            e.Graphics.DrawLine(pen, width - 4, 1, width - 2, 3);
            e.Graphics.DrawLine(pen, 3, (height - 2), 1, (height - 4));
            e.Graphics.DrawLine(pen, width - 4, (height - 2), width - 2, (height - 4));
            pen.Dispose();
        }

        private void DrawOuterBorder(PaintEventArgs e)
        {
            int width = this.Width;
            int height = this.Height;

            // A translucent white gradient, from alpha 10 at the top to 80 at the bottom, drawn
            // just outside the inner border as a soft highlight.
            Brush b = new LinearGradientBrush(this.ClientRectangle, Color.FromArgb(10, Color.White), Color.FromArgb(80, Color.White), 90f);
            Pen penWhiteG = new Pen(b);
            
            e.Graphics.DrawLine(penWhiteG, 2, 0, 0, 2);
            e.Graphics.DrawLine(penWhiteG, 2, 1, 1, 2);
            e.Graphics.DrawLine(penWhiteG, width - 3, 0, width - 1, 2);
            e.Graphics.DrawLine(penWhiteG, width - 3, 1, width - 2, 2);

            e.Graphics.DrawLine(penWhiteG, 2, height - 1, 0, height - 3);
            e.Graphics.DrawLine(penWhiteG, 3, height - 1, 0, height - 4);
            e.Graphics.DrawLine(penWhiteG, width - 3, height - 1, width - 1, height - 3);
            e.Graphics.DrawLine(penWhiteG, width - 3, height - 2, width - 2, height - 3);

            e.Graphics.DrawLine(penWhiteG, 2, 0, width - 3, 0);
            e.Graphics.DrawLine(penWhiteG, 4, height - 1, width - 4, height - 1);
            e.Graphics.DrawLine(penWhiteG, 0, 2, 0, height - 5);
            e.Graphics.DrawLine(penWhiteG, width - 1, 2, width - 1, height - 4);

            penWhiteG.Dispose();
            b.Dispose();
        }

        private void CreateRegion()
        {
            int x = this.Width;
            int y = this.Height;
            // An eight-point outline whose corners are cut by 2 to 3 px; as Region it clips both
            // painting and mouse hits, so the corner pixels show the parent.
            Point[] p = { 
                            new Point(2,0), 
                            new Point(0,2), 
                            new Point(0,y - 3),
                            new Point(3,y),
                            new Point(x - 3,y),
                            new Point(x,y - 3),
                            new Point(x,2),
                            new Point(x - 2,0),
                        };
            GraphicsPath GP = new GraphicsPath();
            GP.AddLines(p);
            // libgdiplus (Mono) makes an empty region from an open figure; GDI+ closes it.
            GP.CloseFigure();
            this.Region = new Region(GP);
        }

        private void DrawText(Graphics g)
        {
            // Hidden text leaves only the background, border and button image.
            if (!Enabled && _hideWhenDisabled) return;
            // The pieces are cut from the whole text, as the unselected text is drawn: cut from the
            // shortened text they ran past its end when the control is narrower than the text.
            string text = Text;
            // The highlight is shown only while focused, so a selection kept after leaving is not
            // drawn.
            if (SelectionLength > 0 && this.Focused)
            {
                float left, right;
                // With a prefix width of 20, the highlight starts at 24 and the selected piece is
                // drawn at 22, the same origin as the first piece at x 2.
                SizeF size = GetTextSize(g, text.Substring(0, SelectionStart), this.Font, this.Size);
                left = size.Width + 4;
                right = GetTextSize(g, text.Substring(0, SelectionStart + SelectionLength), this.Font, this.Size).Width + 4;
                int height = this.Font.Height;
                g.FillRectangle(SystemBrushes.Highlight, left, 3, right - left + 1, this.Font.Height);

                g.DrawString(text.Substring(0, SelectionStart), this.Font, new SolidBrush(this.TextColor), 2, 3);
                g.DrawString(text.Substring(SelectionStart, SelectionLength), this.Font, SystemBrushes.HighlightText, left - 2, 3);
                g.DrawString(text.Substring(SelectionStart + SelectionLength, Text.Length - (SelectionStart + SelectionLength)), this.Font, new SolidBrush(this.TextColor), right - 2, 3);
            }
            else
                g.DrawString(Text, Font, Enabled ? new SolidBrush(TextColor) : SystemBrushes.GrayText, 2, 3);
        }

        private string DecideVisibleText(Graphics g)
        {
            // If the text is wider than the control less 4 px, a cut index is estimated by
            // proportion and refined by SearchPointedChar at the control's width.
            int SizeWidth = this.GetTextSize(g, this.Text, this.Font, this.Size).Width + 4;
            if (SizeWidth > this.Width - 4)
            {
                // For 8 characters, a text width of 120 and a Width of 64, the estimate is 8 * 60
                // / 120 = 4.
                int Pointer = SearchPointedChar((Text.Length * (this.Width - 4)) / SizeWidth, this.Width);
                return Text.Substring(0, Pointer);
            }
            else
                return Text;
        }
        private int SearchPointedChar(int x, int MouseCursor)
        {
            // Starts from estimated index x; Text.Substring requires x to be no more than
            // Text.Length.
            string S = Text.Substring(0, x);
            // If the point lies past the first x characters, scan forward to the first prefix
            // reaching it and return the index before it; otherwise scan back to the first prefix
            // ending before it and return the index after it.
            if (MouseCursor > GetTextSize(CreateGraphics(), S, this.Font, this.Size).Width + 4)
            {
                for (int i = x + 1; i < this.Text.Length; i++)
                {
                    S = Text.Substring(0, i);
                    int SizeWidth = GetTextSize(CreateGraphics(), S, this.Font, this.Size).Width + 3;
                    if (MouseCursor <= SizeWidth) return i - 1;
                }
                // The point lies beyond every measured prefix, so the caret goes to the end.
                return Text.Length;
            }
            else
            {
                for (int i = x - 1; i >= 0; i--)
                {
                    S = Text.Substring(0, i);
                    int SizeWidth = GetTextSize(CreateGraphics(), S, this.Font, this.Size).Width + 3;
                    if (MouseCursor >= SizeWidth) return i + 1;
                }
                // Even the empty prefix, width 3, is past the point, so the caret goes to the
                // start.
                return 0;
            }
        }
        /// <summary>
        /// Returns the size of the string if it were to be drawn using the font provided into a destination area specified by max width and max height
        /// </summary>
        /// <param name="graphics">
        /// Graphics
        /// </param>
        /// <param name="text">
        /// string to measure
        /// </param>
        /// <param name="font">
        /// font to measure text with
        /// </param>
        /// <param name="size">
        /// maximum width and height
        /// </param>
        protected Size GetTextSize(Graphics graphics, string text, Font font, Size size)
        {
            // Empty strings return zero size rather than being measured, which callers need for a
            // caret at position 0.
            if (text.Length == 0)
                return Size.Empty;

            StringFormat format = new StringFormat();
            // FitBlackBox lets glyph overhang count; MeasureTrailingSpaces keeps trailing spaces
            // in prefixes from measuring as zero.
            format.FormatFlags = StringFormatFlags.FitBlackBox |
                     StringFormatFlags.MeasureTrailingSpaces;
            RectangleF layoutRect = new RectangleF(0, 0,
                                       size.Width, size.Height);

            CharacterRange[] range = { new CharacterRange(0, text.Length) };
            Region[] regions = new Region[1];
            format.SetMeasurableCharacterRanges(range);
            regions = graphics.MeasureCharacterRanges(text, font,
                                        layoutRect, format);
            // Bounds are rounded to whole pixels, so widths from here are integers.
            Rectangle rect = Rectangle.Round(regions[0].GetBounds(graphics));
            return new Size(rect.Width, rect.Height);
        }
       
        private void SelectWithMouse(int Point)
        {
            // Full text width plus the 4 px origin used when drawing.
            int MaxPoint = GetTextSize(CreateGraphics(), Text, this.Font, this.Size).Width + 4;
            if (Point >= MaxPoint) SelectionStart = Text.Length;
            else if (Point < 4) SelectionStart = 0;
            else
            {
                // A first guess by proportion: a click at 30 of 60 px in 8 characters gives index
                // 4, which SearchPointedChar then corrects by measuring.
                int Percentage = (Point * 100 / MaxPoint);
                SelectionStart = SearchPointedChar((Text.Length * Percentage) / 100, Point);
            }
        }
        
        protected void FindSelection()
        {
            // On a literal or past the end: if the character before is also literal, the current
            // group is kept and reselected; otherwise the group just left of the caret is chosen.
            if (_formatTemplate.IsMask(SelectionStart))
            {
                if (_formatTemplate.IsMask(SelectionStart - 1))
                {
                    SelectionStart = _formatTemplate.FindStart(selectedGroup);
                    SelectionLength = _formatTemplate.FindLength(SelectionStart, selectedGroup);
                }                
                else
                    SelectedGroup = _formatTemplate.SelectedGroup(SelectionStart - 1);
            }
            else
                SelectedGroup = _formatTemplate.SelectedGroup(SelectionStart);
            Invalidate();
        }

        protected void FindSelection(int Move)
        {
            // Offsets the selection start from the current group's start by Move; the length is
            // then clamped from that new start.
            SelectionStart = _formatTemplate.FindStart(selectedGroup) + Move;
            SelectionLength = _formatTemplate.FindLength(SelectionStart, selectedGroup);
            Invalidate();
        }

        private void FindEditableText(string format)
        {
            bool flag = false;
            int groupID = -1;
            int lastSelectedGroup = 0;
            string formatString;
            if (String.IsNullOrEmpty(format)) formatString = String.Empty;
            else formatString = format.Replace('"', '\'');
            DataType GroupType = DataType.MaskChar;
            _formatTemplate.Clear();
            for (int i = 0; i < formatString.Length; i++)
                if (formatString[i] == '\'')
                    flag = !flag;
                else
                    if (flag || IsTemplateChar(formatString[i]))
                        _formatTemplate.Add(DataType.MaskChar);
                    else
                        switch (formatString[i])
                        {
                            case 'H':
                            case 'h':
                                // A group number grows only when the letter type changes, so
                                // "hh:mm:ss" gives groups 0, 1 and 2 and maxGroup 2; literals do
                                // not reset the type, so "hh:hh" forms a single group 0.
                                if (GroupType != DataType.Hour) groupID++;
                                // The default group is picked only when the caret type is
                                // MaskChar; if the type appears more than once, its last group
                                // wins, and with no match group 0 is used.
                                if (currentType == DataType.MaskChar && defaultType == DataType.Hour) lastSelectedGroup = groupID;
                                _formatTemplate.Add(DataType.Hour, groupID);
                                GroupType = DataType.Hour;
                                break;
                            case 'm':
                                if (GroupType != DataType.Minute) groupID++;
                                if (currentType == DataType.MaskChar && defaultType == DataType.Minute) lastSelectedGroup = groupID;
                                _formatTemplate.Add(DataType.Minute, groupID);
                                GroupType = DataType.Minute;
                                break;
                            case 's':
                                if (GroupType != DataType.Second) groupID++;
                                if (currentType == DataType.MaskChar && defaultType == DataType.Second) lastSelectedGroup = groupID;
                                _formatTemplate.Add(DataType.Second, groupID);
                                GroupType = DataType.Second;
                                break;
                        }
            // Stays -1 when the format has no h, m or s letters.
            maxGroup = groupID;
            // The extra entry gives the caret position just past the last character, which
            // SelectionStart allows, an entry of its own.
            _formatTemplate.Add(DataType.MaskChar);
            // Assigning the property also updates the selection, currentType and the display.
            SelectedGroup = lastSelectedGroup;
        }

        protected bool IsTemplateChar(char chr)
        {
            // Returns true, meaning a literal, for any character outside InputChars.
            for (int i = 0; i < InputChars.Length; i++)
                if (chr == InputChars[i])
                    return false;
            return true;
        }
        public void SetError(string message)
        {
            // Only one tooltip is kept; a previous one is disposed before the new message is
            // attached.
            if (_errorMessage != null)
                _errorMessage.Dispose();
            _errorMessage = new ToolTip();
            _errorMessage.AutoPopDelay = 0;
            _errorMessage.InitialDelay = 250;
            _errorMessage.ReshowDelay = 250;
            // ShowAlways lets the tooltip appear even when the form is not active.
            _errorMessage.ShowAlways = true;
            _errorMessage.SetToolTip(this,message); 
                    
            Error=true;
        }
        public void ClearError()
        {
            // Does nothing unless an error is shown; it runs on value, null-state, focus and
            // enabled changes.
            if (_error)
            {
                if (_errorMessage != null)
                    _errorMessage.Dispose();
                _errorMessage = null;
                Error = false;
            }
        }
        #endregion

        #region "Date Increment"

        private void DateDown()
        {
            // Leaving the null state first restores the normal format and rebuilds the template,
            // which updates currentType before the switch.
            IsNull = false;
            switch (currentType)
            {
                case DataType.Second:
                    // Each part wraps on its own with no borrow: seconds 0 become 59 with hours
                    // and minutes unchanged.
                    if (Value.Seconds > 0) Value = Value.Subtract(new TimeSpan(0, 0, 1));
                    else Value = new TimeSpan(Value.Days * 24 + Value.Hours, Value.Minutes, 59);
                    break;
                case DataType.Minute:
                    if (Value.Minutes > 0) Value = Value.Subtract(new TimeSpan(0, 1, 0));
                    else Value = new TimeSpan(Value.Days * 24 + Value.Hours, 59, Value.Seconds);
                    break;
                case DataType.Hour:
                    // Total hours are compared, so spans over a day step down correctly; from 0
                    // the value wraps to maxHours - 1, that is 23 or 999.
                    if (Value.Days * 24 + Value.Hours > 0) Value = Value.Subtract(new TimeSpan(1, 0, 0));
                    else Value = new TimeSpan(maxHours - 1, Value.Minutes, Value.Seconds);
                    break;

            }
        }

        private void DateUp()
        {
            IsNull = false;
            switch (currentType)
            {
                case DataType.Second:
                    // Seconds 59 become 0 with no carry into minutes; minutes wrap the same way.
                    if (Value.Seconds < 59) Value = Value.Add(new TimeSpan(0, 0, 1));
                    else Value = new TimeSpan(Value.Days * 24 + Value.Hours, Value.Minutes, 0);
                    break;
                case DataType.Minute:
                    if (Value.Minutes < 59) Value = Value.Add(new TimeSpan(0, 1, 0));
                    else Value = new TimeSpan(Value.Days * 24 + Value.Hours, 0, Value.Seconds);
                    break;
                case DataType.Hour:
                    // Hours stop at maxHours - 1 and then wrap to 0: with maxHours 24, 22 becomes
                    // 23 and 23 becomes 0; with 1000, adding an hour beyond 23 rolls into Days and
                    // Text shows the total.
                    if (Value.Days * 24 + Value.Hours < maxHours - 1) Value = Value.Add(new TimeSpan(1, 0, 0));
                    else Value = new TimeSpan(0, Value.Minutes, Value.Seconds);
                    break;
            }
        }
        #endregion

        #endregion

    }
}
