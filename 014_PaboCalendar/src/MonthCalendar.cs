/*
 * Draws a one-month calendar and turns mouse clicks into paging or day selection. The Value
 * setter, the MinDate and MaxDate setters and the year box all go through ShowMonth, which clamps
 * the shown month (m_month) to the months of MinDate and MaxDate, updates the year box and
 * repaints. OnPaint and OnMouseDown share one grid layout through Cell and FirstColumn: a header
 * band, a weekday row, then up to six week rows, so a click maps back to the day drawn there.
 * DaySelected is raised only for a click on an in-range day, after Value has been updated.
 */
using Pabo.Calendar.Properties;
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Pabo.Calendar
{
    /// <summary>
    /// One-month calendar: a header with the previous/next month buttons, the month name and the
    /// year (as text or in a ZBUpDown box, see YearDisplayMethod), a row of weekday names and the
    /// days of the month. Clicking a day between MinDate and MaxDate makes it the Value and raises
    /// DaySelected.
    /// </summary>
    public class MonthCalendar : Control
    {



        #region Atributes

        /// <summary>
        /// Grid geometry shared by painting, hit-testing and DefaultSize, so changing one of these
        /// moves the drawn cells and the clickable areas together.
        /// </summary>
        private const int CellWidth = 24;
        private const int CellHeight = 18;
        private const int HeaderHeight = 24;

        /// <summary>
        /// May carry a time part, which is why OnPaint compares days against m_value.Date.
        /// </summary>
        private DateTime m_value = DateTime.Today;
        /// <summary>
        /// First day of the month on show.
        /// </summary>
        private DateTime m_month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        private DateTime m_minDate = new DateTime(1900, 1, 1);
        private DateTime m_maxDate = new DateTime(9998, 12, 31);
        private bool m_showYear = true;
        private YearDisplayMode m_yearDisplayMethod = YearDisplayMode.Label;
        /// <summary>
        /// Child control that is visible only in UpDownBox mode with ShowYear on; in Label mode the
        /// year is drawn into the title instead.
        /// </summary>
        private ZBUpDown m_year;

        #endregion



        #region Events

        public event DaySelectedEventHandler DaySelected;

        #endregion



        #region Constructors

        public MonthCalendar()
        {
            // ResizeRedraw repaints everything on resize, because the buttons, title and border
            // are placed from Width.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            base.BackColor = Color.White;
            m_year = new ZBUpDown();
            m_year.Size = new Size(56, 20);
            // Width here is still the DefaultSize width of 170, so the box starts at x = 90;
            // OnResize moves it later.
            m_year.Location = new Point(Width - 80, 2);
            m_year.ValueChanged += Year_ValueChanged;
            Controls.Add(m_year);
            // Applies the default year range 1900..9998 to the box and hides it, since the default
            // mode is Label.
            UpdateYearBox();
        }

        #endregion



        #region Properties

        public DateTime Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // Held inside MinDate..MaxDate; the month of the value is shown.
                m_value = value > m_maxDate ? m_maxDate : value < m_minDate ? m_minDate : value;
                // Setting Value also pages the calendar to the clamped value's month.
                ShowMonth(m_value);
            }
        }

        public DateTime MinDate
        {
            get
            {
                return m_minDate;
            }
            set
            {
                m_minDate = value;
                UpdateYearBox();
                // Re-assigning Value clamps the current selection into the new range, e.g. Value
                // 2020-03-15 with MinDate set to 2020-04-01 becomes 2020-04-01.
                Value = m_value;
            }
        }

        public DateTime MaxDate
        {
            get
            {
                return m_maxDate;
            }
            set
            {
                m_maxDate = value;
                UpdateYearBox();
                Value = m_value;
            }
        }

        public bool ShowYear
        {
            get
            {
                return m_showYear;
            }
            set
            {
                m_showYear = value;
                UpdateYearBox();
            }
        }

        public YearDisplayMode YearDisplayMethod
        {
            get
            {
                return m_yearDisplayMethod;
            }
            set
            {
                m_yearDisplayMethod = value;
                UpdateYearBox();
            }
        }

        protected override Size DefaultSize
        {
            get
            {
                // 7 columns plus a 1-pixel border on each side, by the header plus 7 rows (weekday
                // names and six weeks): 170 x 152.
                return new Size(7 * CellWidth + 2, HeaderHeight + 7 * CellHeight + 2);
            }
        }

        #endregion



        #region Private Methods

        /// <summary>
        /// Shows the month of the given date, held between the months of MinDate and MaxDate.
        /// </summary>
        private void ShowMonth(DateTime date)
        {
            DateTime month = new DateTime(date.Year, date.Month, 1);
            // The bounds are month starts, so with MinDate 2020-05-10 May 2020 can still be shown;
            // its earlier days are greyed and refused.
            DateTime first = new DateTime(m_minDate.Year, m_minDate.Month, 1);
            DateTime last = new DateTime(m_maxDate.Year, m_maxDate.Month, 1);
            m_month = month > last ? last : month < first ? first : month;
            // m_month is set first so that, if this raises Year_ValueChanged, that handler reads
            // the new month and rebuilds the same one.
            m_year.Value = m_month.Year;
            Invalidate();
        }

        /// <summary>
        /// The up/down box's own buttons are not held to its MinValue/MaxValue, so the year is
        /// held here before it is used.
        /// </summary>
        private void Year_ValueChanged(object sender, EventArgs e)
        {
            // Example: MinDate 2020-05-10, March 2021 shown, box set to 2020:
            // ShowMonth(2020-03-01) then clamps to 2020-05-01.
            int year = Math.Max(m_minDate.Year, Math.Min(m_maxDate.Year, m_year.Value));
            ShowMonth(new DateTime(year, m_month.Month, 1));
        }

        private void UpdateYearBox()
        {
            m_year.MinValue = m_minDate.Year;
            m_year.MaxValue = m_maxDate.Year;
            m_year.Visible = m_showYear && m_yearDisplayMethod == YearDisplayMode.UpDownBox;
            Invalidate();
        }

        /// <summary>
        /// Column of the first day of the month, counted from the culture's first day of week.
        /// </summary>
        private int FirstColumn()
        {
            // Adding 7 keeps the value non-negative before %, e.g. a month starting on Sunday (0)
            // with Monday (1) first gives (0-1+7)%7 = 6, the last column.
            return ((int)m_month.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
        }

        /// <summary>
        /// Row 0 holds the weekday names, rows 1-6 the weeks.
        /// </summary>
        private Rectangle Cell(int column, int row)
        {
            // x starts at 1 to skip the left border pixel; row 0 starts just below the header at y
            // = 24.
            return new Rectangle(1 + column * CellWidth, HeaderHeight + row * CellHeight, CellWidth, CellHeight);
        }

        #endregion



        #region Overriden Methods

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            m_year.Location = new Point(Width - 80, 2);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Y < HeaderHeight)
            {
                // The 22-pixel strips at each end hold the buttons drawn at x = 4 and Width-20.
                // Since m_month is a month start, with MinDate 2020-05-10 going back works from
                // June (2020-06-01 > 2020-05-10) but not from May.
                if (e.X < 22 && m_month > m_minDate.Date)
                {
                    ShowMonth(m_month.AddMonths(-1));
                }
                else if (e.X >= Width - 22 && m_month < new DateTime(m_maxDate.Year, m_maxDate.Month, 1))
                {
                    ShowMonth(m_month.AddMonths(1));
                }
                return;
            }
            // Example with FirstColumn() = 2: a click at (50, 50) gives column 2, row 1, day 0*7 +
            // 2 - 2 + 1 = 1; column 0 in that row gives day -1, which is ignored.
            int column = (e.X - 1) / CellWidth;
            int row = (e.Y - HeaderHeight) / CellHeight;
            int day = (row - 1) * 7 + column - FirstColumn() + 1;
            // e.X < 1 is tested apart because integer division truncates toward zero, so x = 0
            // would still give column 0; row 0 is the weekday names.
            if (e.X < 1 || column > 6 || row < 1 || day < 1 || day > DateTime.DaysInMonth(m_month.Year, m_month.Month))
            {
                return;
            }
            DateTime date = m_month.AddDays(day - 1);
            // .Date matters because date is midnight: with MinDate 10:00 on some day, that day
            // itself would otherwise be refused.
            if (date < m_minDate.Date || date > m_maxDate)
            {
                return;
            }
            // Set before DaySelected, so handlers already see the new Value.
            Value = date;
            if (DaySelected != null)
            {
                DaySelected(this, new DaySelectedEventArgs(date));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            StringFormat center = new StringFormat();
            center.Alignment = StringAlignment.Center;
            center.LineAlignment = StringAlignment.Center;

            // Header: buttons, month name and, as Label, the year.
            using (Brush header = new SolidBrush(Color.FromArgb(225, 234, 254)))
            {
                g.FillRectangle(header, 0, 0, Width, HeaderHeight);
            }
            g.DrawImage(Resources.prev_month, 4, 4, 16, 16);
            g.DrawImage(Resources.next_month, Width - 20, 4, 16, 16);
            // Month names come from the keys Month1..Month12 in the Idioma.Calendar culture, not
            // from CultureInfo.
            string title = Idioma.Calendar.ResourceManager.GetString("Month" + m_month.Month, Idioma.Calendar.Culture);
            if (m_showYear && m_yearDisplayMethod == YearDisplayMode.Label)
            {
                title += " " + m_month.Year;
            }
            // Centres the title between the back button and either the year box or the next
            // button, so it does not run under the box.
            int titleRight = m_year.Visible ? m_year.Left : Width - 22;
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                g.DrawString(title, bold, Brushes.Black, new RectangleF(22, 0, titleRight - 22, HeaderHeight), center);
            }

            // Weekday names, shortened to two letters.
            int firstDay = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            for (int i = 0; i < 7; i++)
            {
                // (firstDay + i) % 7 turns the column into a DayOfWeek number (0 is Sunday), so
                // keys Day0..Day6 follow the culture's first day; each name needs two or more
                // characters for Substring.
                string name = Idioma.Calendar.ResourceManager.GetString("Day" + (firstDay + i) % 7, Idioma.Calendar.Culture);
                g.DrawString(name.Substring(0, 2), Font, Brushes.DimGray, Cell(i, 0), center);
            }

            // Days; those outside MinDate..MaxDate are greyed, the value is highlighted and
            // today is framed.
            int firstColumn = FirstColumn();
            using (Brush fore = new SolidBrush(ForeColor))
            {
                for (int day = 1; day <= DateTime.DaysInMonth(m_month.Year, m_month.Month); day++)
                {
                    DateTime date = m_month.AddDays(day - 1);
                    // Same layout as OnMouseDown: with firstColumn 6, day 31 is index 36, column
                    // 1, row 6, the last week row.
                    Rectangle cell = Cell((firstColumn + day - 1) % 7, (firstColumn + day - 1) / 7 + 1);
                    Brush text = date < m_minDate.Date || date > m_maxDate ? Brushes.Silver : fore;
                    if (date == m_value.Date)
                    {
                        g.FillRectangle(SystemBrushes.Highlight, cell);
                        text = SystemBrushes.HighlightText;
                    }
                    if (date == DateTime.Today)
                    {
                        // Width-1 and Height-1 keep the outline inside the cell, since
                        // DrawRectangle draws one pixel past the given size.
                        g.DrawRectangle(Pens.Orange, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
                    }
                    g.DrawString(day.ToString(), Font, text, cell, center);
                }
            }
            // Drawn last so it lies over the header and the cells.
            g.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
            base.OnPaint(e);
        }

        #endregion



    }



}
