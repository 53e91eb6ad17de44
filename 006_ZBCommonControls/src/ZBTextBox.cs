/*
 * Wraps an inner MyTextBox in a custom-painted control that draws a cut-corner frame and
 * background from the per-state styles kept in StyledInputControl. It filters keystrokes by
 * DataType and shows a validation error as a tooltip plus a painted sign strip on the right edge.
 * The inner box does the editing, and its KeyPress and TextChanged events are filtered and raised
 * again as this control's own events. When the control is disabled or in error, the inner box is
 * hidden and OnPaint draws the text itself. SetError and ClearError toggle the Error flag, which
 * drives painting, the background path and the strip to invalidate; entering or clicking the
 * control clears the error.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using Utils;

namespace ZBCommonControls
{
	public class ZBTextBox : StyledInputControl
	{
		/// <summary>
		/// The editing surface, parented to this control; OnResize sizes and places it inside the
		/// painted frame.
		/// </summary>
		private MyTextBox control;
		/// <summary>
		/// Alphanumeric has no case in either KeyPress or IsValid, so by default nothing is
		/// filtered or rejected.
		/// </summary>
		private TypeAllowed _DataType = TypeAllowed.Alphanumeric;
		/// <summary>
		/// Cast to a char, this is the decimal mark that KeyPress inserts and that IsValid looks
		/// for.
		/// </summary>
		private DecimalCharacter _Separator = DecimalCharacter.Comma;

		/// <summary>
		/// Changed only through the Error property, whose setter also hides the inner box and
		/// repaints the sign strip.
		/// </summary>
		private bool _error;

		private bool _hideWhenDisabled;

		/// <summary>
		/// SetError creates a new one on each call; ClearError or the next SetError disposes it.
		/// </summary>
		private ToolTip error;

		// The colours below are kept in the state styles of StyledInputControl, so the colour
		// properties and the styles set by the form designer are the same values.

		private Color _foreColor { get { return _styleNormal.TextColor; } set { _styleNormal.TextColor = value; } }
		private Color _DisabledForeColor { get { return _styleDisabled.TextColor; } set { _styleDisabled.TextColor = value; } }
		private Color _FocusedBorderColor { get { return _styleFocused.BorderColor; } set { _styleFocused.BorderColor = value; } }
		private Color _BorderColor { get { return _styleNormal.BorderColor; } set { _styleNormal.BorderColor = value; } }
		private Color _ErrorColor { get { return _styleError.BorderColor; } set { _styleError.BorderColor = value; } }
		/// <summary>
		/// Fixed3D selects the cut-corner painting, path and region; any other value paints and
		/// clips a plain rectangle.
		/// </summary>
		private BorderStyle _Border = BorderStyle.Fixed3D;

        /// <summary>
        /// The Text getter replaces every apostrophe with this char; '\0' makes the getter trim the
        /// text instead.
        /// </summary>
        private char _scapeChar = '\'';

		/// <summary>
		/// User painting with double buffering lets OnPaintBackground and OnPaint draw the whole
		/// frame, and transparency support lets the BackColor setter keep the outer control
		/// transparent.
		/// </summary>
		public ZBTextBox()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer , true);
			SetStyle(ControlStyles.UserPaint , true);
			SetStyle(ControlStyles.Selectable , true);
			SetStyle(ControlStyles.SupportsTransparentBackColor , true);
			SetStyle(ControlStyles.ResizeRedraw , true);
			SetStyle(ControlStyles.Opaque, false);

			_FocusedBorderColor = Color.Orange;
			// This is the error style's border colour, read by the painting through CurrentStyle
			// while Error is set.
			_ErrorColor = Color.FromArgb(254,243,228);
			_styleDisabled.BackColor = Color.WhiteSmoke;

			// The inner box has no border of its own because this control paints the frame around
			// it.
			control = new MyTextBox();
			control.BorderStyle = BorderStyle.None;
			control.Parent = this;
			control.ParentTextBox = this;
			control.Visible = true;

			control.KeyPress += new KeyPressEventHandler(control_KeyPress);
			control.TextChanged +=new EventHandler(control_TextChanged);
		}

		/// <summary>
		/// Asks the base class for the style of the present state, passing Error so that the error
		/// style can be chosen.
		/// </summary>
		private StyleInputProperty CurrentStyle
		{
			get { return GetCurrentStyle(Error); }
		}

		public int MaxLength
		{
			get { return control.MaxLength; }
			set { control.MaxLength = value; }
		}

		public BorderStyle Border
		{
			get
			{
				return _Border;
			}
			// FixedSingle is stored as Fixed3D, so only Fixed3D and None can be read back.
			set
			{
				if (value == BorderStyle.FixedSingle)
					_Border = BorderStyle.Fixed3D;
				else _Border = value;
			}
		}

		public Color DisabledForeColor
		{
			get
			{
				return _DisabledForeColor;
			}
			set
			{
				_DisabledForeColor = value;
				Invalidate();
			}
		}

		public virtual Color FocusedBorderColor
		{
			get
			{
				return _FocusedBorderColor;
			}
			set
			{
				_FocusedBorderColor = value;
				this.Invalidate();
			}
		}

		public virtual Color BorderColor
		{
			get
			{
				return _BorderColor;
			}
			set
			{
				_BorderColor = value;
				this.Invalidate();
			}
		}

		public TypeAllowed DataType
		{
			get
			{
				return _DataType;
			}
			set
			{
				_DataType = value;
			}
		}

		public DecimalCharacter Separator
		{
			get
			{
				return _Separator;
			}
			set
			{
				_Separator = value;
			}
		}

		/// <summary>
		/// True when either the outer control or the inner box has focus, since focus is handed on
		/// to the inner box.
		/// </summary>
		public override bool Focused
		{
			get
			{
				return base.Focused || control.Focused;
			}
		}

		public override string Text
		{
			// With the default apostrophe the text comes back unchanged; with ScapeChar '`',
			// "it's" reads as "it`s"; with '\0', outer spaces are trimmed and apostrophes are
			// kept.
			get
			{
                if (_scapeChar == '\0')
                    return control.Text.Trim();
                else
                    return control.Text.Replace('\'', _scapeChar);
			}
            // Assigning an equal string changes nothing but still clears any error; a disabled or
            // read-only control is invalidated so that the new text is repainted.
            set
            {
                if (control.Text != value)
                {
                    control.Text = value;
                    OnTextChanged(new EventArgs());

                    if (!Enabled || ReadOnly)
                        Invalidate();
                }
                ClearError();
            }
		}

		public bool MultiLine
		{
			get
			{
				return control.Multiline;
			}
			set
			{
                control.Multiline = value;
			}
		}

		public bool HideWhenDisabled
		{
			get
			{
				return _hideWhenDisabled;
			}
			set
			{
				_hideWhenDisabled = value;
			}
		}

		public bool AcceptsReturn
		{
			get
			{
				return control.AcceptsReturn;
			}
			set
			{
				control.AcceptsReturn = value;
			}
		}

		public bool AcceptsTab
		{
			get
			{
				return control.AcceptsTab;
			}
			set
			{
				control.AcceptsTab = value;
			}
		}

		public ScrollBars ScrollBar
		{
			get
			{
				return control.ScrollBars;
			}
			set
			{
				control.ScrollBars = value;
			}
		}

		/// <summary>
		/// Obsolete with the error flag set, so any code that uses it fails to compile; TextColor
		/// writes the same style colour.
		/// </summary>
		[Browsable(false), Obsolete("This property has been subbed by the TextColor property", true)]
		public override Color ForeColor
		{
			get
			{
				return _foreColor;
			}
			set
			{
				_foreColor = value;
				control.ForeColor = _foreColor;
				Invalidate();
			}
		}

		public Color TextColor
		{
			get
			{
				// An unset colour reads back as black.
				if (_foreColor == Color.Empty)
					return Color.Black;
				else
					return _foreColor;
			}
			set
			{
				_foreColor = value;
				control.ForeColor = _foreColor;
				Invalidate();
			}
		}

		public Color ErrorColor
		{
			get
			{
				return _ErrorColor;
			}
			set
			{
				_ErrorColor = value;
			}
		}
		public override Color BackColor
		{
			get
			{
				return control.BackColor;
			}
			set
			{
				// The outer control stays transparent; the inner box and StyleNormal carry the
				// color, and painting reads it from the state's style.
				base.BackColor = Color.Transparent;
				// The inner box gets the colour at once; ApplyStyle later replaces it with the
				// colour of whichever state is painted.
				_styleNormal.BackColor = value;
				control.BackColor = value;
				Invalidate();
			}
		}

		public char PasswordChar
		{
			get
			{
				return control.PasswordChar;
			}
			set
			{
				control.PasswordChar = value;
			}
		}

		public bool ReadOnly
		{
			get
			{
				return control.ReadOnly;
			}
			set
			{
				control.ReadOnly = value;
			}
		}

        public char ScapeChar
        {
            get
            {
                return _scapeChar;
            }
            set
            {
                    _scapeChar = value;
            }
        }

		/// <summary>
		/// Setting the flag hides the inner box so that OnPaint draws the text and the sign; only
		/// the 20-pixel strip at the right edge is invalidated.
		/// </summary>
		protected bool Error
		{
			get
			{
				return _error;
			}
			set
			{
				if (value != _error)
				{
					_error = value;
					this.control.Visible = !value;
					Rectangle rErrorSign = new Rectangle(this.Width - 20,1,20,this.Height-1);
					this.Invalidate(rErrorSign);
				}
			}
		}

		public bool HasError
		{
			get
			{
				return _error;
			}
		}

		/// <summary>
		/// Only IntegerOnly, Decimal and FileName are checked and any other DataType is valid. For
		/// Decimal the separator becomes '0' before the numeric check, so "12,5" with a comma
		/// separator is tested as "1205". FileName rejects the nine characters Windows forbids in
		/// file names.
		/// </summary>
		internal bool IsValid(string value)
		{
			bool bValid = true;

			switch (this.DataType)
			{
				case TypeAllowed.IntegerOnly:
					bValid = Functions.IsNumeric(value);
					break;
				case TypeAllowed.Decimal:
					bValid = Functions.IsNumeric(value.Replace((Char)this.Separator,'0'));
					break;
				case TypeAllowed.FileName:
					bValid = !value.Contains("\\") && !value.Contains("/") && !value.Contains(":") && !value.Contains("*") && !value.Contains("?") && !value.Contains("\"") && !value.Contains("<") && !value.Contains(">") && !value.Contains("|");
					break;
			}
			return bValid;
		}

		public void SetSelection()
		{
			this.control.SelectAll();
		}
		/// <summary>
		/// Disposes any earlier tooltip before creating a new one, so repeated calls keep a single
		/// tooltip; ShowAlways shows it even while the form is inactive.
		/// </summary>
		public void SetError(string message)
		{
			if (this.error != null)
				this.error.Dispose();
			this.error = new ToolTip();
			this.error.AutoPopDelay = 0;
			this.error.InitialDelay = 250;
			this.error.ReshowDelay = 250;
			this.error.ShowAlways = true;
			this.error.SetToolTip(this,message );
			this.Error = true;
		}

		/// <summary>
		/// Disposes the tooltip only while the error is shown, then clears the flag, which makes
		/// the inner box visible again.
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
		/// Focus always moves on to the inner box, where the typing happens.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			this.control.Focus();
			Invalidate();
			base.OnGotFocus (e);
		}

		protected override void OnLeave(EventArgs e)
		{	
			base.OnLeave (e);
			Invalidate();
		}
		/// <summary>
		/// The error is cleared first, so the inner box is visible again before it receives focus.
		/// </summary>
		protected override void OnEnter(EventArgs e)
		{
			this.ClearError();
			this.control.Focus();
			base.OnEnter (e);
			Invalidate();
		}
		protected override void OnMouseClick(MouseEventArgs e)
		{
			this.ClearError();
			this.control.Focus();
			base.OnMouseClick (e);
		}

		/// <summary>
		/// Returns false for the single combination LButton | Back | Shift and otherwise defers to
		/// the base.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			return base.IsInputKey (keyData) && (keyData != (Keys.LButton | Keys.Back | Keys.Shift));
		}

		/// <summary>
		/// Backspace skips all filtering and is not raised again as this control's KeyPress.
		/// Setting Handled blocks the key in the inner box, and only keys that pass are raised
		/// through OnKeyPress.
		/// </summary>
		protected void control_KeyPress(object sender,KeyPressEventArgs e)
		{		

			if (e.KeyChar != (Char)Keys.Back)
			{
				switch (this.DataType)
				{
					case TypeAllowed.IntegerOnly:
						e.Handled = (!Char.IsNumber(e.KeyChar));
						break;
					case TypeAllowed.Decimal:
						// A digit always passes; a comma or dot passes only while Text has no
						// separator yet. With a comma separator, typing '.' after "12" inserts
						// ',', and a later '.' or ',' is blocked.
						e.Handled = (!Char.IsNumber(e.KeyChar)) && ((e.KeyChar != ',' && e.KeyChar != '.') || this.Text.IndexOf((Char)this.Separator) != -1);
						if (e.KeyChar == '.' || e.KeyChar == ',')
						{
							if (!e.Handled)
                                e.KeyChar = (Char)this.Separator;
						}
						break;
					case TypeAllowed.FileName:
						// Blocks the same nine characters that IsValid rejects for FileName.
						e.Handled = e.KeyChar == '\\' || e.KeyChar == '/' || e.KeyChar == ':' || e.KeyChar == '*' || e.KeyChar == '?' || e.KeyChar == '\"' || e.KeyChar == '<' || e.KeyChar == '>' || e.KeyChar == '|';
						break;
				}

				if (!e.Handled)
					this.OnKeyPress(e);
			}
		}
		/// <summary>
		/// Raises every change of the inner text as this control's TextChanged.
		/// </summary>
		private void control_TextChanged(object sender,EventArgs e)
		{
			this.OnTextChanged (new EventArgs());
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged (e);
		}

		/// <summary>
		/// Disabling hides the inner box; OnPaint then draws the text unless HideWhenDisabled is
		/// set.
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e)
		{
			control.Visible = Enabled;
			base.OnEnabledChanged (e);
		}

		/// <summary>
		/// Only the Fixed3D border draws here: the frame, and the text when the inner box is
		/// hidden.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (Border == BorderStyle.Fixed3D)
			{
				DrawInnerBorder(e);
				DrawOuterBorder(e);

                // && binds tighter than ||, so text is drawn when the control is disabled without
                // HideWhenDisabled, or whenever Error is set.
                if (!this.Enabled && !this.HideWhenDisabled || this.Error)
                {
				    string buff;
				    // A password is drawn as PasswordChar repeated to the text length, e.g. "abc"
				    // with '*' gives "***".
				    if (control.PasswordChar == '\0')
					    buff = Text;
				    else
				        buff = String.Empty.PadLeft(Text.Length,control.PasswordChar);

				    Brush vBrush = new SolidBrush(CurrentStyle.TextColor);
				    // The layout box starts three pixels in; Error decides its width.
				    RectangleF vRect = new RectangleF(3, 3, this.Error ? this.Width - 4 : this.Width - 24, this.Height - 3);
				    StringFormat vFormat = new StringFormat(StringFormatFlags.LineLimit);
				    vFormat.Trimming = StringTrimming.EllipsisCharacter;

				    e.Graphics.DrawString(buff, CurrentStyle.Font ?? Font, vBrush, vRect,vFormat);

				    // The sign is a '!' centred ten pixels from the right edge, over the strip
				    // filled in OnPaintBackground.
				    if (this.Error)
				    {
					    vFormat.Alignment = StringAlignment.Center;
					    vFormat.LineAlignment = StringAlignment.Center;
					    Font errFont = new Font("Arial Black",10);
					    e.Graphics.DrawString("!",errFont,Brushes.WhiteSmoke,this.Width-10,9,vFormat);
				    }
                }
			}
			base.OnPaint (e);
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			base.OnPaintBackground (pevent);

			// Each state fills with its style's colour and gradient, so disabled controls get
			// StyleDisabled's background (WhiteSmoke unless set) regardless of BackColor.
			StyleInputProperty style = CurrentStyle;
			// Runs before the fill so that the inner box takes the colours and font of the same
			// style that is painted behind it.
			ApplyStyle(style);
			Brush vBrush = DrawingHelper.GetGradientBrush(this.ClientRectangle, style.BackColor, style.GradientStyle);
			// _backgroundTexture belongs to the base class; when it is set, it is drawn over the
			// gradient.
			TextureBrush vTexture = _backgroundTexture != null ? new TextureBrush(_backgroundTexture) : null;

			if (this.Border == BorderStyle.Fixed3D)
			{
				// The path follows the inner border's cut corners, so the fill stays inside the
				// frame.
				GraphicsPath vPath = GetPath(this.Width ,this.Height );
				pevent.Graphics.FillPath(vBrush,vPath);
				if (vTexture != null)
					pevent.Graphics.FillPath(vTexture,vPath);

				// The strip spans x from Width-19 to Width-2 with its right corners cut, and a
				// line at Width-20 separates it from the text area.
				if (Error)
				{
                    GraphicsPath vSignPath = new GraphicsPath();
                    int width = this.Width;
                    int height = this.Height;
					Point[] vPoints = {
									  new Point(width-19, 1),
									  new Point(width-4, 1),
									  new Point(width-4, 1),
									  new Point(width-2, 3),
									  new Point(width-2, 3),
					  new Point(width-2, height-4),
									  new Point(width-2, height-4),
									  new Point(width-4, height-2),
									  new Point(width-4, height-2),
									  new Point(width - 19, height-2),
									  new Point (width - 19,height-2),
									  new Point(width - 19, 1)
								  };

                    // The strip gets its own vertical gradient brush, replacing vBrush after the
                    // main fill has used it.
                    vBrush = new LinearGradientBrush(new Point(width - 19, 1), new Point(width - 19, height - 2), Color.FromArgb(255, 204, 1), Color.FromArgb(175, 139, 1));
					pevent.Graphics.DrawLine(new Pen(Color.FromArgb(151,121,0)),new Point(width-20,height-2),new Point(width-20,1));
					vSignPath.AddLines(vPoints);
					pevent.Graphics.FillPath(vBrush,vSignPath);
				}
			}
			else
			{
				pevent.Graphics.FillRectangle(vBrush,new Rectangle(0,0,this.Width,this.Height));
				if (vTexture != null)
					pevent.Graphics.FillRectangle(vTexture,new Rectangle(0,0,this.Width,this.Height));
			}
		}

		/// <summary>
		/// The inner box takes the state's colours and font, so it matches the painted background.
		/// </summary>
		private void ApplyStyle(StyleInputProperty style)
		{
			// A style without its own font uses the control's Font. Each property is assigned only
			// when it differs, since this runs on every background paint.
			Font font = style.Font ?? Font;
			if (control.BackColor != style.BackColor)
				control.BackColor = style.BackColor;
			if (control.ForeColor != style.TextColor)
				control.ForeColor = style.TextColor;
			if (!control.Font.Equals(font))
				control.Font = font;
		}
		
		/// <summary>
		/// X and Y are the control's width and height. In error the right edge stops at X-20, which
		/// leaves the sign strip out of the fill; otherwise corners are cut by two pixels, e.g. for
		/// width 100 the top edge runs from x 3 to 96.
		/// </summary>
		private GraphicsPath GetPath(Int32 X, Int32 Y)
		{
			GraphicsPath gp = new GraphicsPath();
          

            Point[] points;

			if (this.Error)
                points = new Point[] {
                                  new Point(3, 1),
								  new Point(X - 19, 1),
								  new Point(X - 20, 1),
								  new Point(X - 20, Y-2),
								  new Point(X - 20, Y-2),
								  new Point(3, Y-2),
								  new Point(3, Y-2),
								  new Point(1, Y-4),
								  new Point(1, Y-4),
								  new Point(1, 3),
								  new Point(1, 3),
								  new Point(3, 1)
							 };
			else
                points = new Point[] {
									  new Point(3, 1),
									  new Point(X - 4, 1),
									  new Point(X - 4, 1),
									  new Point(X - 2, 3),
									  new Point(X - 2, 3),
									  new Point(X - 2, Y-4),
									  new Point(X - 2, Y-4),
									  new Point(X - 4, Y-2),
									  new Point(X - 4, Y-2),
									  new Point(3, Y-2),
									  new Point(3, Y-2),
									  new Point(1, Y-4),
									  new Point(1, Y-4),
									  new Point(1, 3),
									  new Point(1, 3),
									  new Point(3, 1)
									  
								 };
			gp.AddLines(points);
			return gp;
		}
		
		/// <summary>
		/// The inner box is 7 pixels smaller than the control each way, e.g. 100x24 gives 93x17,
		/// and Fixed3D offsets it to (4,3) inside the frame; the region is rebuilt because it is
		/// sized from Width and Height.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (Border == BorderStyle.Fixed3D)
			{
				this.CreateRoundRegion();
				control.Location = new Point(4,3);
			}
			else
			{
				this.CreateRegularRegion();
				control.Location = new Point(0,0);
			}

			control.Size = new Size(Width -7, Height-7);
			base.OnResize (e);

		}

		/// <summary>
		/// Draws the frame with cut corners two pixels inside the edge, in the colour and width of the
		/// state's style.
		/// </summary>
		private void DrawInnerBorder(PaintEventArgs e)
		{
			int width = this.Width;
			int height = this.Height;
			Pen vPen = new Pen(CurrentStyle.BorderColor, CurrentStyle.BorderWidth);

            // The four straight edges come first, then four diagonals that join them across the
            // cut corners.
            e.Graphics.DrawLine(vPen, 3, 1, width - 4, 1);
            e.Graphics.DrawLine(vPen, 3, height-2, width - 4, height-2);
            e.Graphics.DrawLine(vPen, 1, 3, 1, height - 4);
            e.Graphics.DrawLine(vPen, width - 2,3, width - 2, height - 4);

			e.Graphics.DrawLine(vPen,3,1,1,3);
			e.Graphics.DrawLine(vPen,width - 4 ,1,width - 2 ,3);
			e.Graphics.DrawLine(vPen,3,height-2,1,height-4);
			e.Graphics.DrawLine(vPen,width-4,height-2,width-2,height-4);

			vPen.Dispose();
		}

		/// <summary>
		/// Draws a one-pixel outer rim and doubled corner diagonals with a vertical gradient from a
		/// faint red to half-transparent white, giving the frame a soft edge.
		/// </summary>
		private void DrawOuterBorder(PaintEventArgs e)
		{
			int width = this.Width;
			int height = this.Height;

			Color crMnombre = Color.FromArgb(10,Color.Red);
			Color crPlombre = Color.FromArgb(80,Color.White);

			LinearGradientBrush vBrush = new LinearGradientBrush(this.ClientRectangle,crMnombre,crPlombre,90.00F);
			Pen vPen = new Pen(vBrush);

			e.Graphics.DrawLine(vPen,2,0,0,2);
			e.Graphics.DrawLine(vPen,2,1,1,2);

			e.Graphics.DrawLine(vPen,width-3,0,width-1,2);
			e.Graphics.DrawLine(vPen,width-3,1,width-2,2);
			e.Graphics.DrawLine(vPen,2,height-1,0,height-3);
			e.Graphics.DrawLine(vPen,3,height-1,0,height-4);
			e.Graphics.DrawLine(vPen,width-3,height-1,width-1,height-3);
			e.Graphics.DrawLine(vPen,width-3,height-2,width-2,height-3);

			e.Graphics.DrawLine(vPen,2,0,width-3,0);
			e.Graphics.DrawLine(vPen,4,height-1,width-4,height-1);
			e.Graphics.DrawLine(vPen,0,2,0,height-5);
			e.Graphics.DrawLine(vPen,width-1,2,width-1,height-4);

			vPen.Dispose();
			vBrush.Dispose();
		}

		/// <summary>
		/// Clips the control to an octagon with its corners cut, so the rim drawn by
		/// DrawOuterBorder forms the visible edge.
		/// </summary>
		private void CreateRoundRegion()
		{
            int width = this.Width;
            int height = this.Height;

			Point[] points =  {
								  new Point(2, 0),
								  new Point(0, 2),
								  new Point(0, height-3),
								  new Point(3, height),
								  new Point(width-3, height),
								  new Point(width, height-3),
								  new Point(width, 2),
								  new Point(width-2, 0),	
							  };

			GraphicsPath vPath = new GraphicsPath();
			vPath.AddLines(points);
			// libgdiplus (Mono) makes an empty region from an open figure; GDI+ closes it.
			vPath.CloseFigure();
			this.Region = new Region(vPath);
		}

		/// <summary>
		/// Clips to the full rectangle when Border is not Fixed3D.
		/// </summary>
		private void CreateRegularRegion()
		{
			this.Region = new Region(new Rectangle(0,0,this.Width,this.Height));
		}
	}
}
