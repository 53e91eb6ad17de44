/*
 * Draws a combo box with a rounded outline and a drop-down arrow button. Its items live in an
 * ImageList that is hosted in a DropDownContainer, which opens as an owned form below the control.
 * Clicks, list clicks and arrow keys all select through SelectedIndex. That setter pushes the
 * index to the list, raises SelectedIndexChanged and clears any error mark. Items added through
 * AddItem, AddSeparator or AddRange are also recorded in a key dictionary, and LoadDictionary
 * rebuilds it from the list when items arrived only through Items. ShowDropDown attaches form
 * handlers that HideDropDown detaches, so the two calls must stay paired.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ZBCommonControls
{
	/// <summary>
	/// Summary description for ComboBox.
	/// </summary>
	public class ComboBox : StyledInputControl
	{
		/// <summary>
		/// Row count at which the drop-down stops growing taller; also used by the Down key to
		/// scroll to the end.
		/// </summary>
		private int _maxDropDownItems;
		/// <summary>
		/// -1 means nothing is selected; the SelectedIndex setter turns any index at or past the
		/// end, or one naming a SeparatorItem, into -1.
		/// </summary>
		private int _selectedIndex;
		private bool _droppedDown;
		private bool _pressed;
		private bool _error;
		/// <summary>
		/// Widest measured item text in pixels, used by ShowDropDown as the drop-down width when it
		/// exceeds Width - 4; the add methods cap it at 300 and LoadDictionary at Width + 200.
		/// </summary>
		private int itemWidth = 0;
		/// <summary>
		/// Owned form holding the item list; its Control is the list all item and selection calls
		/// go through.
		/// </summary>
		private DropDownContainer container;
		/// <summary>
		/// Attached to the parent form's handle only while the list is dropped down.
		/// </summary>
		private ActivationListener activationListener;
		/// <summary>
		/// Set by PaintButton on every paint, so OnMouseDown hit-tests against the button as last
		/// drawn.
		/// </summary>
		private Rectangle ButtonRectangle;
		/// <summary>
		/// Tooltip created by SetError to carry the error message; disposed by ClearError.
		/// </summary>
		private System.Windows.Forms.ToolTip error;
		/// <summary>
		/// Maps each item's key to the item, alongside the list; Add throws on a duplicate key.
		/// </summary>
		private Dictionary<string, ImageComboItem> itemKeys = new Dictionary<string, ImageComboItem>();
		/// <summary>
		/// True once any add method has run, or once LoadDictionary has found items; while false,
		/// LoadDictionary rebuilds itemKeys from the list.
		/// </summary>
		bool isDictionaryReady = false;
		private string _selectedKey;
		private EventHandler SelectedIndexChangedEvent;
		/// <summary>
		/// Color.Empty until assigned, which BackColor reports as White.
		/// </summary>
		private Color _backColor;
		// The colours below are kept in the state styles of StyledInputControl, so the colour
		// properties and the styles set by the form designer are the same values.
		private Color _foreColor { get { return _styleNormal.TextColor; } set { _styleNormal.TextColor = value; } }

		public struct ShadowGradient
		{
			public Color BeginColor;
			public Color EndColor;
		}

		/// <summary>
		/// Each accessor reads the current delegate, builds the combined or reduced one, and stores
		/// it only if no other thread replaced the field meanwhile, retrying otherwise, so
		/// concurrent subscriptions are not lost.
		/// </summary>
		public event EventHandler SelectedIndexChanged
		{
			add
			{
				EventHandler prev;
				EventHandler next;

				do
				{
					prev = this.SelectedIndexChangedEvent;
					next = (EventHandler)System.Delegate.Combine(prev, value);
				}
				while (System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.SelectedIndexChangedEvent, next, prev) != prev);
			}
			remove
			{
				EventHandler prev;
				EventHandler next;

				do
				{
					prev = this.SelectedIndexChangedEvent;
					next = (EventHandler)System.Delegate.Remove(prev, value);
				}
				while (System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.SelectedIndexChangedEvent, next, prev) != prev);
			}
		}

		/// <summary>
		/// _selectedIndex starts at 0, so the final SelectedIndex = -1 passes the inequality check
		/// and runs the full setter: with no items, 0 &lt;= -1 is false and -1 is not &gt;= 0, so
		/// the list is set to -1 and OnSelectedIndexChanged clears _selectedKey.
		/// </summary>
		public ComboBox()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.Selectable, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.Opaque, false);
			_FocusedBorderColor = Color.Orange;
			_ErrorColor = Color.FromArgb(254, 243, 228);
			_styleDisabled.BackColor = Color.WhiteSmoke;
			_styleDisabled.TextColor = SystemColors.GrayText;
			container = new DropDownContainer();
			activationListener = new ActivationListener(this);
			isDictionaryReady = false;
			container.Control.Click += new EventHandler(Control_Click);
			container.Control.MouseUp += new MouseEventHandler(Control_MouseUp);
			container.Control.KeyDown += new KeyEventHandler(Control_KeyDown);
			MaxDropDownItems = 8;
			SelectedIndex = -1;
		}

		/// <summary>
		/// The drop-down container is created by this control and disposed here, ahead of the base
		/// cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			container.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Fills the dictionary from the list first if needed, so key lookups in FindItem and
		/// SelectItem also see items added through Items.
		/// </summary>
		private Dictionary<string, ImageComboItem> ItemKeys
		{
			get
			{
				LoadDictionary();
				return itemKeys;
			}
		}

		private Color _DisabledForeColor = Color.Black;
		/// <summary>
		/// Also passed to the drop-down container so its focused border matches the control's.
		/// </summary>
		public virtual Color FocusedBorderColor
		{
			get { return _FocusedBorderColor; }
			set
			{
				_FocusedBorderColor = value;
				container.FocusedBorderColor = value;
				Invalidate();
			}
		}

		private Color _FocusedBorderColor { get { return _styleFocused.BorderColor; } set { _styleFocused.BorderColor = value; } }
		public virtual Color BorderColor
		{
			get { return _BorderColor; }
			set
			{
				_BorderColor = value;
				Invalidate(new Rectangle(Width - 10, Height - 10, Width, Height));
			}
		}

		private Color _BorderColor { get { return _styleNormal.BorderColor; } set { _styleNormal.BorderColor = value; } }

		/// <summary>
		/// Every colour, font and gradient used in painting is read through this, so the Error flag
		/// switches the whole look at once.
		/// </summary>
		private StyleInputProperty CurrentStyle
		{
			get { return GetCurrentStyle(Error); }
		}
		[DefaultValue(typeof(Color), "White")]
		[Localizable(true)]
		public new Color BackColor
		{
			// Reports White until a colour has been assigned.
			get { return _backColor == Color.Empty ? Color.White : _backColor; }
			set
			{
				_backColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Marked obsolete as an error, so any compiled use fails; it still reads and writes the
		/// same normal-state text colour as TextColor.
		/// </summary>
		[Obsolete( "This property has been subbed by the TextColor property", true )]
		[Browsable( false )]
		public override Color ForeColor
		{
			get { return _foreColor; }
			set
			{
				_foreColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Reports Black while the normal style has no text colour; the setter also colours the
		/// list so drop-down text matches.
		/// </summary>
		[DefaultValue( typeof( Color ), "Black" )]
		public Color TextColor
		{
			get 
			{ 
				if ( _foreColor == Color.Empty )
				{
					return Color.Black;
				}

				return _foreColor; 
			}
			set 
			{ 
				_foreColor = value;
				container.Control.ForeColor = _foreColor;
				Invalidate();
			}
		}

		public override bool Focused
		{
			get { return base.Focused; }
		}

		public int MaxDropDownItems
		{
			get { return _maxDropDownItems; }
			set { _maxDropDownItems = value; }
		}

		/// <summary>
		/// IndexOf gives -1 for an object not in the list, which the SelectedIndex setter turns
		/// into no selection.
		/// </summary>
		public object SelectedItem
		{
			get { return container.Control.SelectedItem; }
			set
			{
				if (container.Control.SelectedItem != value)
					SelectedIndex = container.Control.Items.IndexOf(value);
			}
		}

		/// <summary>
		/// For 3 items, setting 3 fails 3 &lt;= 3, so the index becomes -1 with no event; setting 1
		/// updates the list first, so handlers reading SelectedItem see the new item, then clears
		/// any error after the handlers run.
		/// </summary>
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if (_selectedIndex != value)
				{
					if (Items.Count <= value || (value >= 0 && Items[value] is SeparatorItem))
					{
						_selectedIndex = -1;
						return;
					}
					
					_selectedIndex = value;
					container.Control.SelectedIndex = _selectedIndex;
					EventArgs e = new EventArgs();
					OnSelectedIndexChanged(e);

					if ( Error )
					{
						ClearError();
					}
				}
			}
		}

		/// <summary>
		/// Counts every list entry, separators included.
		/// </summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int ItemCount
		{
			get { return container.Control.Items.Count; }
		}

		/// <summary>
		/// Acts only on a change of value; ShowDropDown and HideDropDown set _droppedDown
		/// themselves, so calling them directly keeps this property accurate.
		/// </summary>
		public bool DroppedDown
		{
			get { return _droppedDown; }
			set
			{
				if (_droppedDown != value)
				{
					_droppedDown = value;
					if (value)
						ShowDropDown();
					else HideDropDown();
				}
			}
		}

		private bool Pressed
		{
			get { return _pressed; }
			set { _pressed = value; }
		}

		/// <summary>
		/// The list's own collection. Entries added here skip itemKeys and itemWidth until
		/// LoadDictionary runs, and Text, SelectedKey and OnPaint cast entries to ImageComboItem.
		/// </summary>
		[Editor(typeof(ImageList.ImageComboItemEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Localizable(true)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		public ListBox.ObjectCollection Items
		{
			get
			{
				return container.Control.Items;
			}
		}

		/// <summary>
		/// The getter returns the selected item's Item string. The setter selects the first item
		/// whose list text starts with value, case-insensitive: with "Apple" and "Apricot", setting
		/// "Ap" selects Apple, while base.Text keeps "Ap".
		/// </summary>
		public override string Text
		{
			get
			{
				if ( SelectedIndex != -1 )
				{
					return ( (ImageComboItem)container.Control.Items[SelectedIndex] ).Item;
				}
				else
				{
					return string.Empty;
				}

			}
			set
			{
				SelectedIndex = container.Control.FindString(value);
				if (SelectedIndex == -1)
				{
					base.Text = string.Empty;
				}
				else
				{
					base.Text = value;
				}
			}
		}

		/// <summary>
		/// Read from the selected list item, not from _selectedKey.
		/// </summary>
		public string SelectedKey
		{
			get
			{
				if ( SelectedIndex != -1 )
				{
					return ( (ImageComboItem)container.Control.Items[SelectedIndex] ).Key;
				}
				else
				{
					return string.Empty;
				}

			}
		}

		/// <summary>
		/// Set by SetError and ClearError; changing it repaints with the error style, the error
		/// strip and the "!" mark.
		/// </summary>
		protected bool Error
		{
			get { return _error; }
			set
			{
				_error = value;
				Invalidate();
			}
		}

		public Color ErrorColor
		{
			get { return _ErrorColor; }
			set
			{
				_ErrorColor = value;
				Invalidate();
			}
		}

		private Color _ErrorColor { get { return _styleError.BorderColor; } set { _styleError.BorderColor = value; } }
		protected override Cursor DefaultCursor
		{
			get { return Cursors.Hand; }
		}

		/// <summary>
		/// Copies the item's text and key before raising the event, so handlers read current Text
		/// and key values; with no selection only the key is cleared.
		/// </summary>
		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if ( SelectedIndex > -1 )
			{
				base.Text = SelectedItem.ToString();
				_selectedKey = ( (ImageComboItem)SelectedItem ).Key;
			}
			else
			{
				_selectedKey = string.Empty;
			}

			if ( SelectedIndexChangedEvent != null ) SelectedIndexChangedEvent( this, e );

			Invalidate();
		}

		/// <summary>
		/// Key presses in the open list run through this control's own OnKeyDown, so arrows skip
		/// separators the same way, and focus comes back here.
		/// </summary>
		private void Control_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyDown(e);
			Focus();
		}

		/// <summary>
		/// When a mouse press lands on a separator, the previous index is restored. TopIndex is
		/// captured first and put back afterwards, because changing the selection can scroll the
		/// list.
		/// </summary>
		private void Control_MouseUp( object sender, MouseEventArgs e )
		{
			ImageList control = sender as ImageList;

			int topIndex = container.Control.TopIndex;
			if ( control.SelectedItem is SeparatorItem )
			{
				control.SelectedIndex = _selectedIndex;
				container.Control.TopIndex = topIndex;
			}
		}

		/// <summary>
		/// A click on a real item commits it and closes the list; a click on a separator leaves the
		/// list open.
		/// </summary>
		private void Control_Click(object sender, EventArgs e)
		{
			// Check that we arn't a separator item
			if ( !( ( sender as ImageList ).SelectedItem is SeparatorItem ) )
			{
				SelectedIndex = ((ListBox) sender).SelectedIndex;
				DroppedDown = false;
			}
		}

		/// <summary>
		/// Closes the list before the base leave handling, then repaints so the focused border
		/// style goes away.
		/// </summary>
		protected override void OnLeave(EventArgs e)
		{
			this.DroppedDown = false;
			base.OnLeave(e);
			Invalidate(this.ClientRectangle);
		}

		/// <summary>
		/// Attached to the form's LostFocus by ShowDropDown and detached by HideDropDown.
		/// </summary>
		protected void ComboBox_LostFocus(object sender, EventArgs e)
		{
			this.DroppedDown = false;

		}

		/// <summary>
		/// Repaints so the focused style's border appears.
		/// </summary>
		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			Invalidate(this.ClientRectangle);

		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);

		}

		/// <summary>
		/// Text starts at x 24 beside an image drawn at (6, 2), or at x 1 without one. For Width
		/// 120 the text box is 104 wide, 96 with an error, 80 with an image, and 72 with both.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Image tmpImage = null;
			if (_selectedIndex != -1) tmpImage = ((ImageComboItem)Items[_selectedIndex]).Image;

			RectangleF textRect;

			if (tmpImage != null)
			{
				e.Graphics.DrawImage(tmpImage, 6, 2);
				textRect = new RectangleF(24, 3, Width - (Error ? 24 + 24 : 24 + 16), Height - 3);
			}
			else
			{
				textRect = new RectangleF(1, 3, Width - (Error ? 24 : 24 - 8), Height - 3);
			}
			

			// The arrow button is drawn at Width - 18, 15 wide, from y 3 down to Height - 4; in
			// error state the "!" mark takes its place.
			int buttonStartPosition = Width - 16;


			DrawInnerBorder(e);
			DrawOuterBorder(e);
			
			Brush td = new SolidBrush(CurrentStyle.TextColor);
			StringFormat sFormat = new StringFormat();
			sFormat.FormatFlags = StringFormatFlags.NoWrap;
			sFormat.Trimming = StringTrimming.EllipsisCharacter;
			// Falls back to the control's Font when the current style sets none.
			e.Graphics.DrawString(Text, CurrentStyle.Font ?? Font, td, textRect, sFormat);

			if ( Error )
			{
				sFormat.Alignment = StringAlignment.Center;
				sFormat.LineAlignment = StringAlignment.Center;

				Font f = new Font( "Arial Black", 10 );

				e.Graphics.DrawString( "!", f, Brushes.WhiteSmoke, Width - 10, 9, sFormat );
			}
			else
			{
				this.PaintButton( e.Graphics, buttonStartPosition - 2, 3, 15, Height - 7 );
			}

			base.OnPaint( e );
		}

		/// <summary>
		/// Fills the rounded outline from GetPath with the style's gradient, then any background
		/// texture over it. In error state GetPath stops at Width - 20, and the right strip gets an
		/// amber gradient with a dark dividing line at Width - 20.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);

			// Each state fills with its style's colour and gradient (disabled: WhiteSmoke unless
			// set).
			Brush b = DrawingHelper.GetGradientBrush(ClientRectangle, CurrentStyle.BackColor, CurrentStyle.GradientStyle);

			GraphicsPath gp = GetPath(Width, Height);
			e.Graphics.FillPath(b, gp);
			if (_backgroundTexture != null)
			{
				using (TextureBrush texture = new TextureBrush(_backgroundTexture))
					e.Graphics.FillPath(texture, gp);
			}
			
			if ( Error )
			{
				GraphicsPath error = new GraphicsPath();
				int nWidth = Width;
				int nHeight = Height;

				Point[] errorPolygon = {
										  new Point(nWidth - 19, 1),
										  new Point(nWidth - 4, 1),
										  new Point(nWidth - 4, 1),
										  new Point(nWidth - 2, 3),
										  new Point(nWidth - 2, 3),
										  new Point(nWidth - 2, nHeight - 4),
										  new Point(nWidth - 2, nHeight - 4),
										  new Point(nWidth - 4, nHeight - 2),
										  new Point(nWidth - 4, nHeight - 2),
										  new Point(nWidth - 19, nHeight - 2),
										  new Point(nWidth - 19, nHeight - 2),
										  new Point(nWidth - 19, 1)
									  };
				b = new LinearGradientBrush( new Point( nWidth - 19, 1 ),new Point( nWidth - 19, nHeight - 2 ),
												Color.FromArgb( 255, 204, 1 ), Color.FromArgb( 175, 139, 1 ) );
				e.Graphics.DrawLine( new Pen( Color.FromArgb( 151, 121, 0 ) ), new Point( nWidth - 20, nHeight - 2 ), new Point( nWidth - 20, 1 ) );
				error.AddLines( errorPolygon );
				e.Graphics.FillPath( b, error );
			}
		}

		/// <summary>
		/// The window region depends on the size, so it is rebuilt on every resize.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			CreateRoundRegion();

			base.OnResize (e);
		}

		/// <summary>
		/// X and Y are the width and height. The outline has 2-pixel diagonal corners; in error
		/// state its right edge is a straight line at X - 20, leaving room for the error strip.
		/// </summary>
		private GraphicsPath GetPath(int X, int Y)
		{
			GraphicsPath gp = new GraphicsPath();

			Point[] rounded;
			if (Error)
			{
				rounded = new Point[]   {
											new Point(3,1),
											new Point(X - 19, 1),
											new Point(X - 20, 1),
											new Point(X - 20, Y - 2), 
											new Point(X - 20, Y - 2), 
											new Point(3, Y - 2), 
											new Point(3, Y - 2), 
											new Point(1, Y - 4), 
											new Point(1, Y - 4), 
											new Point(1, 3), 
											new Point(1, 3),
											new Point (3,1)
										};
			}
			else
			{
				rounded = new Point[]   {
											new Point(3,1),
											new Point(X - 4, 1),
											new Point(X - 4, 1),
											new Point(X - 2, 3),
											new Point(X - 2, 3),
											new Point(X - 2, Y - 4), 
											new Point(X - 2, Y - 4),
											new Point(X - 4, Y - 2), 
											new Point(X - 4, Y - 2),
											new Point(3, Y - 2), 
											new Point(3, Y - 2), 
											new Point(1, Y - 4), 
											new Point(1, Y - 4), 
											new Point(1, 3),
											new Point(1, 3),
											new Point (3,1)
										};
			}
			gp.AddLines(rounded);
			return gp;

		}

		protected override void OnClick(EventArgs e)
		{
			Focus();
			base.OnClick(e);
		}

		/// <summary>
		/// Clicking a control marked in error clears the mark and takes focus.
		/// </summary>
		protected override void OnMouseClick( MouseEventArgs e )
		{
			if ( Error )
			{
				ClearError();
				Focus();
			}

			base.OnMouseClick( e );
		}

		/// <summary>
		/// A press anywhere on the control toggles the list. Pressed is true only inside the last
		/// drawn button, and PaintButton uses it for the sunken shading.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Pressed = ButtonRectangle.Contains(e.X, e.Y);
			Invalidate(ButtonRectangle);

			DroppedDown = !DroppedDown;
			this.Focus();
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			Pressed = false;
			Invalidate(ButtonRectangle);
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Up and Down skip separators. With [separator, A, B] and A selected, Up finds nothing, so
		/// the selection stays and TopIndex 0 shows the leading separator. With nothing selected,
		/// Down starts its search at index 0.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Up)
			{
				if (SelectedIndex > 0)
				{
					int nextIndex = FindNotSeparator(SelectedIndex - 1, false);
					if (nextIndex != -1)
					{
						SelectedIndex = nextIndex;
					}
					else if (SelectedIndex == 1)
					{
						container.Control.TopIndex = 0;
					}
				}

				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Down)
			{
				if (SelectedIndex < Items.Count - 1)
				{
					int nextIndex = FindNotSeparator(SelectedIndex + 1, true);
					if (nextIndex != -1)
					{
						SelectedIndex = nextIndex;
					}
					else if (SelectedIndex == container.Control.Items.Count - 2)
					{
						// When only separators lie below, the list scrolls so its last rows show:
						// 12 items with 8 visible rows gives TopIndex 4.
						container.Control.TopIndex = (container.Control.Items.Count - MaxDropDownItems);
					}
				}

				e.Handled = true;
			}

			base.OnKeyDown(e);
		}

		/// <summary>
		/// Claims Up and Down as input keys, so they reach OnKeyDown instead of moving focus
		/// between controls.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			if (keyData == Keys.Up || keyData == Keys.Down)
			{
				return true;
			}

			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// Traces the same chamfered outline as GetPath in the current style's border colour and
		/// width.
		/// </summary>
		private void DrawInnerBorder(PaintEventArgs e)
		{
			int nWidth = Width;
			int nHeight = Height;

			Pen p = new Pen(CurrentStyle.BorderColor, CurrentStyle.BorderWidth);
			e.Graphics.DrawLine(p, 3, 1, nWidth - 4, 1);
			e.Graphics.DrawLine(p, 3, nHeight - 2, nWidth - 4, nHeight - 2);

			e.Graphics.DrawLine(p, 1, 3, 1, nHeight - 4);
			e.Graphics.DrawLine(p, nWidth - 2, 3, nWidth - 2, nHeight - 4);

			e.Graphics.DrawLine(p, 3, 1, 1, 3);
			e.Graphics.DrawLine(p, nWidth - 4, 1, nWidth - 2, 3);

			e.Graphics.DrawLine(p, 3, nHeight - 2, 1, nHeight - 4);
			e.Graphics.DrawLine(p, nWidth - 4, nHeight - 2, nWidth - 2, nHeight - 4);

			p.Dispose();
		}

		/// <summary>
		/// Draws a faint halo one pixel outside the inner border, with alpha running from 1 at the
		/// top to 8 at the bottom, to soften the clipped edge.
		/// </summary>
		private void DrawOuterBorder(PaintEventArgs e)
		{
			int nWidth = Width;
			int nHeight = Height;

			LinearGradientBrush lBrush = new LinearGradientBrush(this.ClientRectangle, Color.FromArgb(1, Color.Red), Color.FromArgb(8, Color.White),90f);
			Pen pn = new Pen(lBrush);

			e.Graphics.DrawLine(pn, 2, 0, 0, 2);
			e.Graphics.DrawLine(pn, 2, 1, 1, 2);

			e.Graphics.DrawLine(pn, nWidth - 3, 0, nWidth - 1, 2);
			e.Graphics.DrawLine(pn, nWidth - 3, 1, nWidth - 2, 2);

			e.Graphics.DrawLine(pn, 2, nHeight - 1, 0, nHeight - 3);
			e.Graphics.DrawLine(pn, 3, nHeight - 1, 0, nHeight - 4);

			e.Graphics.DrawLine(pn, nWidth - 3, nHeight - 1, nWidth - 1, nHeight - 3);
			e.Graphics.DrawLine(pn, nWidth - 3, nHeight - 2, nWidth - 2, nHeight - 3);

			e.Graphics.DrawLine(pn, 2, 0, nWidth - 3, 0);
			e.Graphics.DrawLine(pn, 4, nHeight - 1, nWidth - 4, nHeight - 1);

			e.Graphics.DrawLine(pn, 0, 2, 0, nHeight - 5);
			e.Graphics.DrawLine(pn, nWidth - 1, 2, nWidth - 1, nHeight - 4);

			pn.Dispose();
			lBrush.Dispose();
		}

		/// <summary>
		/// Clips the window to an octagon with cut corners of 2 to 3 pixels, so pixels outside the
		/// drawn border belong to whatever is behind the control.
		/// </summary>
		private void CreateRoundRegion()
		{
			int nWidth = Width;
			int nHeight = Height;

			Point[] rounded = {
								  new Point(2, 0), 
								  new Point(0, 2),
								  new Point(0, nHeight - 3), 
								  new Point(3, nHeight), 
								  new Point(nWidth - 3, nHeight), 
								  new Point(nWidth, nHeight - 3),
								  new Point(nWidth, 2),
								  new Point(nWidth - 2, 0)
							  };
			GraphicsPath gp = new GraphicsPath();  
			gp.AddLines(rounded);
			// libgdiplus (Mono) makes an empty region from an open figure; GDI+ closes it.
			gp.CloseFigure();
			this.Region = new Region(gp);
		}

		private void CreateRegularRegion()
		{
			this.Region = new Region(new Rectangle(0, 0, this.Width, this.Height));
		}

		/// <summary>
		/// Stores the hit area, then turns width and height into right and bottom coordinates. For
		/// Width 120 and Height 21 that gives x 102 and y 3, right 117 and bottom 17; the down
		/// arrow is the triangle spanning x + 4 to x + 11.
		/// </summary>
		private void PaintButton(Graphics g, int x, int y, int width, int height)
		{
			ButtonRectangle = new Rectangle(x, y, width, height + 1);
			width = width + x;
			height = height + y;

			Point[] rounded =   {
									new Point(x + 1, y), 
									new Point(x, y + 1),
									new Point(x, height - 1), 
									new Point(x + 1, height), 
									new Point(width - 2, height), 
									new Point(width - 1, height - 1), 
									new Point(width - 1, y + 1),
									new Point (width - 2, y),
									new Point (x + 1, y)
								};

			GraphicsPath gp = new GraphicsPath();
			gp.AddLines(rounded);

			Pen p = new Pen(Color.FromArgb(183, 202, 245));
			g.DrawPath(p, gp);
			p.Dispose();

			Brush b;

			if (Enabled)
			{
				b = new LinearGradientBrush(new Rectangle(x + 2, y + 2, width - x - 4, height - 6),
					Color.FromArgb(225, 234, 254), Color.FromArgb(182, 206, 245), 90f);
			}
			else
			{
				b = new LinearGradientBrush(new Rectangle(x + 2, y + 2, width - x - 4, height - 6),
					Color.FromArgb(225, 234, 234), Color.FromArgb(202, 226, 255), 90f);
			}

			g.FillRectangle(b, x + 2, y + 2, width - x - 4, height - 6);
			b.Dispose();

			if (Enabled)
			{
				b = new SolidBrush(Color.FromArgb(77, 97, 132));
			}
			else 
			{
				b = new SolidBrush(Color.FromArgb(172, 168, 153));
			}

			g.FillPolygon(b, new Point[] { new Point(x + 4, y + 6), new Point(x + 7, y + 10), new Point(x + 11, y + 6) });
			b.Dispose();

			// Three rings of black, with alpha 80, 45 and 15 stepping inward, make the button look
			// pushed in.
			if (Pressed)
			{
				Pen tmpPen = new Pen(Color.FromArgb(80, 0, 0, 0));

				g.DrawLine(tmpPen, new Point(x, y + 1), new Point(x, height - 1));
				g.DrawLine(tmpPen, new Point(x + 1, height), new Point(width - 2, height));
				g.DrawLine(tmpPen, new Point(width - 1, height - 1), new Point(width - 1, y + 1));
				g.DrawLine(tmpPen, new Point(width - 2, y), new Point(x + 1, y));

				tmpPen.Dispose();
				tmpPen = new Pen(Color.FromArgb(45, 0, 0, 0));
				g.DrawLine(tmpPen, new Point(x + 1, y), new Point(x + 1, height));
				g.DrawLine(tmpPen, new Point(x, height - 1), new Point(width - 1, height - 1));
				g.DrawLine(tmpPen, new Point(width - 2, height), new Point(width - 2, y));
				g.DrawLine(tmpPen, new Point(width - 1, y + 1), new Point(x, y + 1));
				tmpPen.Dispose();

				tmpPen = new Pen(Color.FromArgb(15, 0, 0, 0));
				g.DrawLine(tmpPen, new Point(x + 2, y), new Point(x + 2, height));
				g.DrawLine(tmpPen, new Point(x, height - 2), new Point(width - 1, height - 2));
				g.DrawLine(tmpPen, new Point(width - 3, height), new Point(width - 3, y));
				g.DrawLine(tmpPen, new Point(width - 1, y + 2), new Point(x, y + 2));
				tmpPen.Dispose();
			}
		}

		/// <summary>
		/// Needs a Parent and a containing form. The list opens 2 pixels in and Height - 2 down
		/// from the control's screen position. With ItemHeight 15, 20 items and 8 visible rows, it
		/// is 15 * 8 + 3 = 123 high, and an empty list is still one row tall.
		/// </summary>
		public void ShowDropDown()
		{
			LoadDictionary();
			Point loc = Parent.PointToScreen(Location);
			Focus();
			loc.Y += Height - 2;
			loc.X += 2;

			this.FindForm().LostFocus += new EventHandler(ComboBox_LostFocus);

			container.Location = loc;
			Form currentForm = this.FindForm();
			currentForm.AddOwnedForm(container);
			activationListener.AssignHandle(currentForm.Handle);

			if (container.Control.Items.Count > MaxDropDownItems)
			{
				container.Height = (container.Control.ItemHeight * MaxDropDownItems) + 3;
			}
			else if ( container.Control.Items.Count > 0 )
			{
				container.Height = ( container.Control.ItemHeight * container.Control.Items.Count ) + 3;
			}
			else
			{
				container.Height = container.Control.ItemHeight + 3; 
			}

			if (itemWidth < Width - 4)
				container.Width = Width - 4;
			else container.Width = itemWidth;

			// Syncs the list's highlight with the current selection before the list appears.
			container.Control.SelectedIndex = SelectedIndex;

			container.ShowDropDown();
			_droppedDown = true;
			// Moving the form closes the drop-down, since the list would otherwise stay at its old
			// screen position. The handler is removed again when the list closes.
			currentForm.Move += new EventHandler(ComboBox_Move);
		}

		void ComboBox_Move(object sender, EventArgs e)
		{
			this.HideDropDown();
		}

		/// <summary>
		/// Reverses every attachment made by ShowDropDown. Removing a newly built delegate works
		/// because delegates compare equal by target and method.
		/// </summary>
		protected virtual void HideDropDown()
		{
			container.HideDropDown();
			Form currentForm = this.FindForm();
			currentForm.RemoveOwnedForm(container);
			currentForm.Move -= new EventHandler(ComboBox_Move);
			activationListener.ReleaseHandle();
			_droppedDown = false;
			this.FindForm().LostFocus -= new EventHandler(ComboBox_LostFocus);
		}

		/// <summary>
		/// An empty key makes the item text the key, so two items with the same text and no key
		/// throw on the second.
		/// </summary>
		public void AddItem( string item )
		{
			AddItem( item, string.Empty );
		}

		public void AddItem( string item, string key )
		{
			AddItem( item, key, null );
		}

		/// <summary>
		/// Measuring stops once itemWidth has reached the 300-pixel cap. The key goes into itemKeys
		/// before the item goes into the list.
		/// </summary>
		public void AddItem( string item, string key, Image image )
		{
			if (this.IsDisposed) return;
			if (itemWidth != 300)
			{
				int width = GetStringWidth(this.CreateGraphics(), item, this.Font);
				if (width > 300) width = 300;
				if (width > itemWidth) itemWidth = width;
			}

			ImageComboItem ici = new ImageComboItem();
			ici.Item = item;
			ici.Key = key == string.Empty ? item : key;
			ici.Image = image;
			// Throws if the key is already present, before the item reaches the list, so the list
			// and the key lookup stay in step.
			itemKeys.Add( ici.Key, ici );
			container.Control.Items.Add( ici );
			isDictionaryReady = true;
		}

		/// <summary>
		/// Uses item.Key as given, with no fallback to the text.
		/// </summary>
		public void AddItem( ImageComboItem item )
		{
			if (itemWidth != 300)
			{
				int width = GetStringWidth(this.CreateGraphics(), item.Item, this.Font);
				if (width > 300) width = 300;
				if (width > itemWidth) itemWidth = width;
			}
			
			itemKeys.Add( item.Key, item );
			container.Control.Items.Add( item );
			isDictionaryReady=true;
		}

		/// <summary>
		/// Shares one Graphics across a whole AddRange call instead of creating one per item.
		/// </summary>
		private void AddItem( ImageComboItem item, Graphics graphics )
		{
			if (itemWidth != 300)
			{
				int width = GetStringWidth(graphics, item.Item, this.Font);
				if (width > 300) width = 300;
				if (width > itemWidth) itemWidth = width;
			}

			itemKeys.Add( item.Key, item );
			container.Control.Items.Add( item );
			isDictionaryReady=true;
		}

		public void AddSeparator( Color backColour )
		{
			AddSeparator( backColour, " " );
		}

		public void AddSeparator( Color backColour, string szLabel )
		{
			AddSeparator( backColour, szLabel, string.Empty );
		}

		public void AddSeparator( Color backColour, string szLabel, string szKey )
		{
			AddSeparator( backColour, szLabel, szKey, null );
		}

		/// <summary>
		/// A separator is keyed and measured like an item, falling back to its label as the key;
		/// SelectedIndex and the arrow keys refuse to land on it.
		/// </summary>
		public void AddSeparator( Color backColour, string szLabel, string szKey, Image img )
		{
			int nWidth = GetStringWidth(this.CreateGraphics(), szLabel, this.Font);
			if (nWidth > 300) nWidth = 300;
			if (nWidth > itemWidth) itemWidth = nWidth;

			SeparatorItem ici = new SeparatorItem();
			ici.Item = szLabel;
			ici.Key = szKey == string.Empty ? szLabel : szKey;
			ici.Image = img;
			ici.BackColour = backColour;
			itemKeys.Add( ici.Key, ici );
			container.Control.Items.Add( ici );
			isDictionaryReady = true;
		}

		/// <summary>
		/// Items are added one at a time; if a key is a duplicate the exception stops the loop, and
		/// earlier items stay added.
		/// </summary>
		public void AddRange( string[] items )
		{
			for ( int i = 0; i<items.Length; i++ )
			{
				AddItem( items[i], string.Empty );
			}
		}

		/// <summary>
		/// keys, and images in the next overload, are read at the same index as items, so they need
		/// at least as many entries.
		/// </summary>
		public void AddRange( string[] items, string[] keys )
		{
			for ( int i = 0; i<items.Length; i++ )
			{
				AddItem( items[i], keys[i] );
			}
		}

		public void AddRange( string[] items, string[] keys, Image[] images )
		{
			for ( int i = 0; i<items.Length; i++ )
			{
				AddItem( items[i], keys[i], images[i] );
			}
		}

		public void AddRange( ImageComboItem[] items )
		{
			Graphics g = CreateGraphics();
			for ( int i = 0; i<items.Length; i++ )
			{
				AddItem( items[i], g );
			}
		}

		/// <summary>
		/// Resets the list, the key map, the selection and the measured width; clearing the
		/// selection raises SelectedIndexChanged if something was selected.
		/// </summary>
		public void Clear()
		{
			container.Control.Items.Clear();
			itemKeys.Clear();
			this.SelectedIndex = -1;
			this.itemWidth = 0;
		}

		/// <summary>
		/// Clears the selection first, so the removal cannot leave SelectedIndex pointing at a
		/// shifted entry, then removes the key and the list entry.
		/// </summary>
		public void DeleteItem( int index )
		{
			this.SelectedIndex = -1;
			itemKeys.Remove( ( (ImageComboItem)container.Control.Items[index] ).Key );
			container.Control.Items.RemoveAt( index );
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for an unknown key, rather than
		/// returning -1.
		/// </summary>
		public int FindItem( string key )
		{
			return container.Control.Items.IndexOf( ( ItemKeys[key] ) );
		}

		/// <summary>
		/// A null or unknown key clears the selection. A known key goes through SelectedItem, which
		/// does nothing if that item is already selected in the list.
		/// </summary>
		public void SelectItem( string key )
		{
			if ( key != null && ItemKeys.ContainsKey( key ) )
			{
				SelectedItem = ( ItemKeys[key] );
				_selectedKey = key;
			}
			else
			{
				SelectedIndex = -1;
				_selectedKey = string.Empty;
			}

		}

		/// <summary>
		/// Each call creates a new tooltip that shows the message on hover. AutoPopDelay 0 is
		/// passed as given; setting Error repaints with the error strip.
		/// </summary>
		public void SetError( string message )
		{			
			error = new ToolTip();

			error.AutoPopDelay = 0;
			error.InitialDelay = 250;
			error.ReshowDelay = 250;
			error.ShowAlways = true;
			error.SetToolTip( this, message );

			Error = true;
			this.Invalidate();
		}

		/// <summary>
		/// Disposing the tooltip removes its message from the control.
		/// </summary>
		public void ClearError()
		{
			if ( error != null )
			{
				error.Dispose();
			}

			Error = false;
		}

		/// <summary>
		/// Measures the whole string inside a 1000 by 1000 layout box and returns the right edge of
		/// its bounds plus 4, truncated: a right edge of 57.6 gives 61.
		/// </summary>
		internal int GetStringWidth(Graphics graphics, string text, Font font)
		{
			StringFormat stringFormat = new StringFormat();
			RectangleF rectF = new RectangleF(0, 0, 1000, 1000);

			// create the CharacterRange Array
			CharacterRange[] characterRanges = {new CharacterRange(0, text.Length)};
			Region[] regions = new Region[1];

			stringFormat.SetMeasurableCharacterRanges(characterRanges);

			// get the regions
			regions = graphics.MeasureCharacterRanges(text, font, rectF, stringFormat);

			rectF = regions[0].GetBounds(graphics);

			return (int)(rectF.Right + 4.0f);
		}

		/// <summary>
		/// Rebuilds the key map and itemWidth from the list, adding 10 to each measured width and
		/// capping it at Width + 200. An empty list leaves isDictionaryReady false, so a later call
		/// tries again.
		/// </summary>
		private void LoadDictionary()
		{
            if ( !isDictionaryReady )
            {
                int iCounter = 0;
                for ( ; iCounter < ItemCount; iCounter++ )
                {
                    ImageComboItem m_Item = (ImageComboItem)container.Control.Items[iCounter];
                    itemKeys.Add( m_Item.Key, m_Item );
					int len = GetStringWidth( this.CreateGraphics(), m_Item.Item, Font ) + 10;
					if (len > Width + 200 ) len = Width + 200;
                    if ( len > itemWidth ) itemWidth = len;
                }

				isDictionaryReady = (iCounter != 0);
            }
		}

		/// <summary>
		/// Scans from nStart inclusive, up or down, and returns the first index that is not a
		/// SeparatorItem, or -1 if every remaining entry is one.
		/// </summary>
		private int FindNotSeparator( int nStart, bool bSearchDown )
		{
			int index = -1;

			if ( bSearchDown )
			{
				for ( int i = nStart; i < Items.Count; i++ )
				{
					if ( !( Items[i] is SeparatorItem ) )
					{
						index = i;
						break;
					}
				}
			}
			else
			{
				for ( int i = nStart; i >= 0; i-- )
				{
					if ( !( Items[i] is SeparatorItem ) )
					{
						index = i;
						break;
					}
				}
			}

			return index;
		}
	}
}
