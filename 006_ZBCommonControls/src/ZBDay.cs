using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZBCommonControls
{
    /// <summary>
    /// One 32x32 day cell of a Mes: the day number at the top right, the Event label at the
    /// bottom and the ids of what is set on that day. A click toggles the day in the Mes'
    /// SelectedDays (painting it in the Mes' ColorSelection at the click, or back in ColorMark) and raises the Mes'
    /// DaySelected; mouse down and up are passed on to the Mes' MouseDown and MouseUp.
    /// </summary>
    public class ZBDay : Label
    {
        private Label _event;
        private Color _colorSelection;
        private Color _colorMark;

        public ZBDay()
        {
            Size = new Size(32, 32);
            TextAlign = ContentAlignment.TopRight;
            _event = new Label();
            _event.BackColor = Color.Transparent;
            _event.Dock = DockStyle.Bottom;
            // Two lines of the 6 pt font (a variant's "Var." and its id) need 20 px under Mono.
            _event.Height = 20;
            _event.Font = new Font(FontFamily.GenericSansSerif, 6f);
            _event.TextAlign = ContentAlignment.BottomLeft;
            _event.Click += new EventHandler(Event_Click);
            _event.MouseDown += new MouseEventHandler(Event_MouseDown);
            _event.MouseUp += new MouseEventHandler(Event_MouseUp);
            Controls.Add(_event);
        }

        /// <summary>
        /// Text of what is set on the day (incident or variant).
        /// </summary>
        public Label Event
        {
            get { return _event; }
        }

        /// <summary>
        /// Position of the cell in the Mes' grid (0 to 41).
        /// </summary>
        public int Index { get; set; }

        public string DayTypeId { get; set; }

        public string WorkdayId { get; set; }

        public string EventId { get; set; }

        public string VariantId { get; set; }

        public int VariantType { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// Back colour while the day is selected.
        /// </summary>
        public Color ColorSelection
        {
            get { return _colorSelection; }
            set { _colorSelection = value; }
        }

        /// <summary>
        /// Back colour the day returns to when it is unselected.
        /// </summary>
        public Color ColorMark
        {
            get { return _colorMark; }
            set { _colorMark = value; }
        }

        protected override void OnClick(EventArgs e)
        {
            Mes month = Parent as Mes;
            if (month != null)
            {
                if (month.SelectedDays.Contains(this))
                {
                    month.SelectedDays.Remove(this);
                    BackColor = _colorMark;
                }
                else
                {
                    month.SelectedDays.Add(this);
                    BackColor = month.ColorSelection;
                }
                month.OnDaySelected(this, e);
            }
            base.OnClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Mes month = Parent as Mes;
            if (month != null)
                month.Mes_MouseDown(this, e);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            Mes month = Parent as Mes;
            if (month != null)
                month.Mes_MouseUp(this, e);
            base.OnMouseUp(e);
        }

        private void Event_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }

        private void Event_MouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        private void Event_MouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }
    }
}
