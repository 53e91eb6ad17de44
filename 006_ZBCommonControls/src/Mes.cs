/*
 * Draws a one-month calendar as a Windows Forms user control. It has a title bar with previous and
 * next arrows, a row of seven weekday labels and a fixed 6 by 7 grid of ZBDay cells with Monday
 * first. The constructor builds the child controls once. FillDays later numbers the grid for the
 * current Month and Year, enables only that month's days, and colours each day from the
 * LogCalendar entry stored under its yyyyMMdd key. AddCalendarModification records or replaces
 * entries in that shared dictionary, and GetModifiedDays returns those whose new value differs
 * from the old. The Month setter refills the grid when it changes after start-up; the colour, font
 * and cursor properties reach existing child controls only where their setters push them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Utils;
using System.Collections.Generic;


namespace ZBCommonControls {
public class Mes : UserControl {

	/// <summary>
	/// Six rows of seven cells; the index is row * 7 + column, with column 0 under Monday. Leading
	/// and trailing cells show neighbouring-month numbers and stay disabled.
	/// </summary>
	public ZBDay[] Days = new ZBDay[42];
	public List<ZBDay> SelectedDays = new List<ZBDay>();
	/// <summary>
	/// The enabled cells of the shown month in date order, so MonthDays[k] holds day k + 1. Each
	/// FillDays run rebuilds it.
	/// </summary>
	public List<ZBDay> MonthDays = new List<ZBDay>();
	private Label[] WeekDays = new Label[7];
	/// <summary>
	/// Background for a day with an incident id; an incident wins over a variant or a day type.
	/// </summary>
	internal Color ColIncident = Color.FromArgb(160, 220, 220);
	internal Color ColVariant = Color.FromArgb(220, 220, 160);
    /// <summary>
    /// Indexed by the day type id parsed to an integer, so that id must lie in 0 to 9 to pick one
    /// of these ten colours.
    /// </summary>
    internal Color[] ColDayType = new Color[] { 
        Color.FromArgb(215, 255, 255), 
        Color.FromArgb(255, 255, 215), 
        Color.FromArgb(255, 224, 192), 
        Color.FromArgb(255, 215, 215), 
        Color.FromArgb(255, 192, 192), 
        Color.FromArgb(215, 255, 215), 
        Color.FromArgb(215, 215, 255), 
        Color.FromArgb(255, 215, 255), 
        Color.FromArgb(180, 255, 180), 
        Color.FromArgb(255, 190, 130) };

	public delegate void DaySelectedHandler(object sender, EventArgs e);

    public event DaySelectedHandler DaySelected;
    
    /// <summary>
    /// InitializeComponent must run before LoadCalendar, because LoadCalendar sends lblHoy and
    /// lblFondo to the back and adds the weekday and day controls beside them.
    /// </summary>
    public Mes() {
        Dispose();
        InitializeComponent();
        LoadCalendar();
    }

	public delegate void MonthChangeEventHandler();


	/// <summary>
	/// These backing fields are set straight from the clock in LoadCalendar, bypassing the Month
	/// setter, so construction fires no MonthChange and runs no fill.
	/// </summary>
	private MonthChangeEventHandler evMonthChange;		private int vMonth;
	private int vYear;

    /// <summary>
    /// Raised by the Month setter after the value changes and before the grid is refilled, so
    /// handlers see the new Month while the cells still show the old one.
    /// </summary>
    public event MonthChangeEventHandler MonthChange
    {
        add { evMonthChange = (MonthChangeEventHandler)System.Delegate.Combine(evMonthChange, value); }
        remove { evMonthChange = (MonthChangeEventHandler)System.Delegate.Remove(evMonthChange, value); }
    }

	private int vTodayBorder;
	private Cursor vCursor;
	private Font vFont;
	private Color vColorBack;
	private Color vColorFore;
	private Color vColorSelection;
	private Color vColorTitle;
	private Color vColorTitleBack;
	private Color vColorWeek;
	private Color vColorToday;
	private Color vColorBorder;
	/// <summary>
	/// False until LoadCalendar has created the weekday labels and day cells. Setters that loop
	/// over those controls check it so they never reach unset array entries.
	/// </summary>
	private bool Started;
	private bool vShowToday;
	private bool vPublic;

	public delegate void MouseDownEventHandler(object sender, MouseEventArgs e);

	private MouseDownEventHandler evMouseDown;



    public event MouseDownEventHandler MouseDown
    {
        add { evMouseDown = (MouseDownEventHandler)System.Delegate.Combine(evMouseDown, value); }
        remove { evMouseDown = (MouseDownEventHandler)System.Delegate.Remove(evMouseDown, value); }
    }


	public delegate void MouseUpEventHandler(object sender, MouseEventArgs e);

	private MouseUpEventHandler evMouseUp;


    public event MouseUpEventHandler MouseUp
    {
        add { evMouseUp = (MouseUpEventHandler)System.Delegate.Combine(evMouseUp, value); }
        remove { evMouseUp = (MouseUpEventHandler)System.Delegate.Remove(evMouseUp, value); }
    }

    protected override void Dispose(bool disposing) {
		if (disposing && components != null) {
			foreach (ZBDay dia in SelectedDays) {
				dia.Dispose();
			}
			foreach (ZBDay dia in MonthDays) {
				dia.Dispose();
			}
			foreach (Label lbl in WeekDays) {
				lbl.Dispose();
			}
            components.Dispose();
		}
	}

    internal Label lblHoy;
    internal PictureBox picCursor;
    internal Label lblTitleRight;
    internal Label lblTitleLeftB;
    internal Label lblTitleLeft;
    internal Label lblTitleRightB;
    internal Label lblMes;
    internal Label lblFondo;
    private System.ComponentModel.IContainer components;
    private Dictionary<string, LogCalendar> m_allDaysInfo;

    /// <summary>
    /// Any resize is undone by snapping to lblFondo's 232 x 228. That is 7 * 33 + 1 wide and 30 + 6
    /// * 33 high, exactly covering the title, the weekday row and the grid.
    /// </summary>
    private void Mes_Resize(object sender, System.EventArgs e)
    {
        this.Size = lblFondo.Size;
    }


	/// <summary>
	/// Passes the original sender and arguments on to subscribers of this class's own MouseDown
	/// event.
	/// </summary>
	public void Mes_MouseDown(object sender, MouseEventArgs e) {
        if (evMouseDown != null) { evMouseDown(sender, e); }
	}

	public void Mes_MouseUp(object sender, MouseEventArgs e) {
        if (evMouseUp != null) { evMouseUp(sender, e); }
	}

	/// <summary>
	/// Steps forward one month but stops at December, and never changes the year. The Month setter
	/// then fires MonthChange and refills the grid.
	/// </summary>
	private void lblTitleRight_Click(object sender, System.EventArgs e) {
		if (this.Month != 12) {
			this.Month += 1;
		}
	}

	/// <summary>
	/// Mirror of the right arrow: it steps back one month and stops at January.
	/// </summary>
	private void lblTitleLeft_Click(object sender, System.EventArgs e) {
		if (this.Month != 1) {
			this.Month -= 1;
		}
	}

	/// <summary>
	/// Lets other code in the assembly raise DaySelected, passing its own sender through.
	/// </summary>
	internal void OnDaySelected(object sender, EventArgs e) {
        if (DaySelected != null) {
            DaySelected(sender, e);
        }
    }

    /// <summary>
    /// Carga los nombres de los dias de la semana en la parte superior del calendario
    /// </summary>
    private void LoadCalendar() {
        // No FillDays call happens here, so the cells get no dates until FillDays runs or Month
        // changes.
        vYear = System.DateTime.Now.Year;
        vMonth = System.DateTime.Now.Month;

        m_allDaysInfo = new Dictionary<string, LogCalendar>();

        CreateWeekDays();
        CreateDays();
        // lblFondo is sent back last so it ends up bottommost. Its colour then shows through the
        // one-pixel gaps between cells as grid lines, and lblHoy sits just above it.
        lblHoy.SendToBack();
        lblFondo.SendToBack();
        Started = true;


        // With Started now true, reassigning these pushes the stored title-back and week colours
        // into the new weekday labels, which CreateWeekDays created with a red background.
        ColorTitleBack = ColorTitleBack;
        ColorWeek = ColorWeek;
    }

    /// <summary>
    /// Crea y posiciona los labels con los nombres de los dias
    /// </summary>
    private void CreateWeekDays() {
        // Columns run Monday to Sunday, 33 px apart starting at x = 1, matching the day cells
        // below.
        for (int i = 0; i <= 6; i++) {
            WeekDays[i] = new Label();
            WeekDays[i].Name = "DiaSemana" + i;
            // 14 px reach the day cells at y = 30; at 13 px Mono's labels showed no text.
            WeekDays[i].Size = new Size(33, 14);
            WeekDays[i].Location = new System.Drawing.Point(i * 33 + 1, 16);
            WeekDays[i].BackColor = Color.Red;
            switch (i) {
                case 0:
                    WeekDays[i].Text = Utils.CalendarFunctions.GetShortDayName(System.DayOfWeek.Monday);
                    break;
                case 1:
                    WeekDays[i].Text = Utils.CalendarFunctions.GetShortDayName(System.DayOfWeek.Tuesday);
                    break;
                case 2:
                    WeekDays[i].Text = Utils.CalendarFunctions.GetShortDayName(System.DayOfWeek.Wednesday);
                    break;
                case 3:
                    WeekDays[i].Text = Utils.CalendarFunctions.GetShortDayName(System.DayOfWeek.Thursday);
                    break;
                case 4:
                    WeekDays[i].Text = Utils.CalendarFunctions.GetShortDayName(System.DayOfWeek.Friday);
                    break;
                case 5:
                    WeekDays[i].Text = Utils.CalendarFunctions.GetShortDayName(System.DayOfWeek.Saturday);
                    break;
                case 6:
                    WeekDays[i].Text = Utils.CalendarFunctions.GetShortDayName(System.DayOfWeek.Sunday);
                    break;
            }
            this.Controls.Add(WeekDays[i]);
        }
        // The last label is one pixel narrower so it ends at x = 231, leaving a one-pixel border
        // inside the 232-px background.
        WeekDays[6].Size = new Size(32, 14);
    }

    /// <summary>
    /// Crea y posiciona los controles que representan los dias del calendario.
    /// </summary>
    private void CreateDays() {
        int I;
        int j;
        int Fila = 0;
        // Cells are 33 px apart on both axes, so the sixth row starts at y = 5 * 33 + 30 = 195.
        for (j = 0; j <= 5; j++) {
            for (I = 0; I <= 6; I++) {
                Days[Fila] = new ZBDay();
                Days[Fila].Location = new System.Drawing.Point(I * 33 + 1, j * 33 + 30);
                // Selection colour and cursor are copied only here, once, so later changes to
                // ColorSelection or CursorDay do not reach existing cells. FontDay does push its
                // changes.
                Days[Fila].ColorSelection = ColorSelection;
                Days[Fila].Cursor = vCursor;
                Days[Fila].Font = vFont;
                this.Controls.Add(Days[Fila]);
                Days[Fila].ColorMark = BackColor;
                Fila += 1;
            }
        }
    }

    /// <summary>
    /// Asigna el año, mes y dia de cada control de dia
    /// </summary>
    public void FillDays() {
        // A zero year would make the DateTime constructor below throw, so it falls back to the
        // current year.
        if (this.Year == 0) {
            this.Year = System.DateTime.Now.Year;
        }
        int I;
        // Every cell is first reset to blank, disabled and in the week colour, so cells outside
        // the month keep that look.
        for (I = 0; I <= 41; I += 1) {
            Days[I].Text = string.Empty;
            Days[I].Event.Text = string.Empty;
            Days[I].BackColor = vColorWeek;
            Days[I].Index = I;
            Days[I].Enabled = false;
        }
        this.MonthDays.Clear();
        this.SelectedDays.Clear();
        int DIni;
        int LastDay;
        DateTime FechaIni = new DateTime(this.Year, this.Month, 1);

        // Day 1 is normally placed at index DayOfWeek + 6, in the second row; a Monday start gives
        // 7, so the whole first row shows the previous month. A Saturday start in a 31-day month
        // would give 12 and end at index 42, past the last cell, so it moves up to 5. A Sunday
        // start already gives 6, and Friday's 11 plus 31 days ends exactly at index 41.
        if (FechaIni.DayOfWeek == DayOfWeek.Saturday & System.DateTime.DaysInMonth(this.Year, this.Month) == 31)
        {
          DIni = (int)FechaIni.DayOfWeek - 1;
        }
        else
        {
          DIni = (int)(FechaIni.DayOfWeek) + 6;
        }
        // January's previous month is December, which always has 31 days.
        if (this.Month == 1)
        {
            LastDay = 31;
        }
        else
        {
            LastDay = System.DateTime.DaysInMonth(this.Year, this.Month - 1);
        }
        // Leading cells count up to the previous month's last day: with DIni = 7 and LastDay = 30,
        // indices 0 to 6 read 24 to 30.
        for (I = 0; I< DIni; I += 1)
        {
            Days[I].Text = (LastDay - DIni + I + 1).ToString();
        }
        int Dia = 0;
        for (I = DIni; I< DIni + System.DateTime.DaysInMonth(this.Year, this.Month); I += 1)
        {
            Dia += 1;
            Days[I].Enabled = true;
            // Loads the stored ids for this date before they are tested below.
            FillDayInfo(ref Days[I], Dia);
            // Only one marker shows: an incident beats a variant, which beats a day type. Empty,
            // "None" and "N" all count as no id.
            if (!string.IsNullOrEmpty(Days[I].EventId) && Days[I].EventId != "None" && Days[I].EventId != "N")
            {
                Days[I].Event.Text = "Inc. " + Days[I].EventId;
                Days[I].BackColor = ColIncident;
            }
            else if (!string.IsNullOrEmpty(Days[I].VariantId) && Days[I].VariantId != "None" && Days[I].VariantId != "N")
            {
                Days[I].Event.Text = "Var. \r" + Days[I].VariantId;
                Days[I].BackColor = ColVariant;
            }
            else if (!string.IsNullOrEmpty(Days[I].DayTypeId) && Days[I].DayTypeId != "None" && Days[I].DayTypeId != "N")
            {
                Days[I].Event.Text = string.Empty;
                Days[I].BackColor = ColDayType[Utils.Conversor.StringToInt(Days[I].DayTypeId)];
            }
            else
            {
                Days[I].Event.Text = string.Empty;
            }
            Days[I].ColorMark = Days[I].BackColor;
            Days[I].Text = Dia.ToString();
            this.MonthDays.Add(Days[I]);
        }
        // Dia now equals the month length, so the trailing cells restart at 1 right after the last
        // day.
        for (I = DIni + Dia; I<= 41; I += 1)
        {
            Days[I].Text = (I - (DIni + Dia) + 1).ToString();
        }
        // Posicionar en el dia actual
        if (this.Month == System.DateTime.Now.Month)
        {
            if (this.Year == System.DateTime.Now.Year)
            {
                for (I = 0; I< System.DateTime.DaysInMonth(Year, Month); I += 1)
                {
                    if (System.Convert.ToInt32(MonthDays[I].Text) == System.DateTime.Now.Day)
                    {
                        // The frame label is offset up and left by the border width and brought
                        // forward, then the day cell is brought in front of it, so only the
                        // frame's edges show around the cell.
                        lblHoy.Location = new Point(MonthDays[I].Location.X - vTodayBorder, MonthDays[I].Location.Y - vTodayBorder);
                        lblHoy.Visible = vShowToday;
                        lblHoy.BringToFront();
                        MonthDays[I].BringToFront();
                    }
                }
            }
            else
            {
                lblHoy.Visible = false;
            }
        }
        else
        {
            lblHoy.Visible = false;
        }
    }

    /// <summary>
    /// Looks the date up under a yyyyMMdd key built from Year, Month and the day; for example,
    /// 2024, 3 and 5 give "20240305".
    /// </summary>
    private void FillDayInfo(ref ZBDay dayInfo, int dayOfMonth)
    {

        if (this.m_allDaysInfo == null)
        {
            m_allDaysInfo = new Dictionary<string, LogCalendar>();
        }
        LogCalendar allDayInfo = new LogCalendar();
        if ((m_allDaysInfo.TryGetValue(this.Year.ToString() + this.Month.ToString().PadLeft(2, '0') + dayOfMonth.ToString().PadLeft(2, '0'), out allDayInfo)))
        {
            // Only days with a recorded entry are filled from its NewValue; the other days have
            // their ids cleared, as ClearDays does, so nothing is kept from the month shown before.
            dayInfo.Comments = allDayInfo.NewValue.Comments;
            dayInfo.DayTypeId = allDayInfo.NewValue.DayTypeId;
            dayInfo.EventId = allDayInfo.NewValue.EventId;
            dayInfo.VariantId = allDayInfo.NewValue.VariantId;
            dayInfo.VariantType = (int)allDayInfo.NewValue.VariantType;
            dayInfo.WorkdayId = allDayInfo.NewValue.WorkdayId;
        }
        else
        {
            dayInfo.DayTypeId = string.Empty;
            dayInfo.EventId = string.Empty;
            dayInfo.VariantId = string.Empty;
            dayInfo.WorkdayId = string.Empty;
        }
        this.SelectedDays.Clear();
    }


    /// <summary>
    /// The entry is stored under calendarModification.Date as given, so that string must follow the
    /// yyyyMMdd form FillDayInfo builds, or the day will never be painted.
    /// </summary>
    public void AddCalendarModification(DayInfo calendarModification)
    {
        if (m_allDaysInfo == null)
        {
            m_allDaysInfo = new Dictionary<string, LogCalendar>();
        }
        LogCalendar calendarLog = new LogCalendar();
        // An existing log for the date is reused, keeping its OldValue. It is removed first
        // because Dictionary.Add throws on a duplicate key.
        if (m_allDaysInfo.TryGetValue(calendarModification.Date, out calendarLog))
        {
            m_allDaysInfo.Remove(calendarModification.Date);
        }
        calendarLog.NewValue = calendarModification;
        m_allDaysInfo.Add(calendarModification.Date, calendarLog);
    }

    //OBTIENE LA LISTA FINAL DE CAMBIOS HECHOS AL CALENDARIO.
    //RECORRE EL DICCIONARIO COMPARANDO CADA COMO DE OLD VALUE Y NEW VALUE SI SON IGUALES NO LO 
    //GUARDA EN EL NUEVO DICIONARIO
    public Dictionary<string, LogCalendar> GetModifiedDays()
    {
        // Entries keep their keys and LogCalendar objects. The comparison uses DayInfo's own
        // Equals, so a day that was changed and then set back to its old value is left out.
        Dictionary<string, LogCalendar> returnDictionary = new Dictionary<string, LogCalendar>();
        foreach (KeyValuePair<string, LogCalendar> kp in m_allDaysInfo)
        {
            DayInfo diaActual = kp.Value.NewValue;
            if (!diaActual.Equals(kp.Value.OldValue))
            {
                returnDictionary.Add(kp.Key, kp.Value);
            }
        }
        return returnDictionary;
    }

    /// <summary>
    /// Blanks the ids held by the day cells but leaves m_allDaysInfo untouched, so the refill below
    /// paints the current month's recorded entries again.
    /// </summary>
    public void ClearDays()
    {
        for (int I = 1; I <= 12; I++)
        {
            for (int J = 1; J <= 41; J++)
            {
                Days[J].DayTypeId = string.Empty;
                Days[J].EventId = string.Empty;
                Days[J].VariantId = string.Empty;
                Days[J].WorkdayId = string.Empty;
            }
        }
        // The grid is refilled after Month and Year are reset to today; setting Month to a
        // different value also refills, while setting Year alone does not.
        Month = System.DateTime.Now.Month;
        Year = System.DateTime.Now.Year;
        // Called explicitly because Month may already be current, and because a Month change
        // refills before Year is reset, using the old year.
        FillDays();

        SelectedDays.Clear();
    }

	/// <summary>
	/// El fondo del control.
	/// </summary>
	[
	System.ComponentModel.Browsable(false)
	]
    public new Color BackColor
    {
        get { return base.BackColor; }
		set {
			base.BackColor = value;
		}
	}

	/// <summary>
	/// Color de fondo para los dias.
	/// </summary>
	[
	System.ComponentModel.Category("Appearance")
	,System.ComponentModel.Description("Color de fondo de los dias")
	]
	public Color ColorBack {
		get { return vColorBack; }
		set {
			vColorBack = value;
			this.BackColor = value;
			// After start-up this also repaints the month's cells, overriding incident, variant
			// and day-type colours until the next FillDays.
			if (Started) {
				for (int I=0; I< MonthDays.Count; I += 1) {
					MonthDays[I].BackColor = value;
				}
			}
		}
	}

	/// <summary>
	/// Color de fuente de el control.
	/// </summary>
	[
	System.ComponentModel.Browsable(false)
	]
    public new Color ForeColor
    {
        get { return base.ForeColor; }
		set { base.ForeColor = value;}
	}

	/// <summary>
	/// Color de la fuente de los dias
	/// </summary>
	[
	System.ComponentModel.Description("Color de fuente de los dias")
	,System.ComponentModel.Category("Appearance")
	]
	public Color ColorFore {
		get { return vColorFore; }
		set {
			vColorFore = value;
			ForeColor = value;
			if (Started) {
				// Only the enabled month cells take the colour; the neighbouring-month cells keep
				// theirs.
				for (int I=0; I< MonthDays.Count; I += 1) {
					MonthDays[I].ForeColor = value;
				}
			}
		}
	}

	/// <summary>
	/// Color de fondo para los dias seleccionados.
	/// </summary>
	[
	System.ComponentModel.Category("Appearance")
	,System.ComponentModel.Description("Color de fondo de los elementos seleccionados.")
	]
	public Color ColorSelection {
		get { return vColorSelection; }
		set {
			vColorSelection = value;
		}
	}

	/// <summary>
	/// Color para las etiquetas de los dias de la semana
	/// </summary>
	[
	System.ComponentModel.Description("Color del fondo de los dias de la semana. Tambien se aplica al fondo de los dias no seleccionables.")
	,System.ComponentModel.Category("Appearance")
	]
	public Color ColorWeek {
		get { return vColorWeek; }
		set {
			// Applied to the weekday labels now; the disabled cells pick it up at the next
			// FillDays.
			vColorWeek = value;
			if (Started) {
				for (int I=0; I<= 6; I += 1) {
					WeekDays[I].BackColor = value;
				}
			}
		}
	}

	/// <summary>
	/// Color de fondo del titulo.
	/// </summary>
	[
	System.ComponentModel.Category("Appearance")
	,System.ComponentModel.Description("Color de fondo del titulo del calendario. Tambien se aplica a la fuente de los dias de la semana.")
	]
	public Color ColorTitleBack {
		get { return vColorTitleBack; }
		set {
			vColorTitleBack = value;
			// The title labels take this colour at once, even before start-up; the weekday labels'
			// text takes it only after start-up.
			lblMes.BackColor = value;
			lblTitleLeft.BackColor = value;
			lblTitleRight.BackColor = value;
			if (Started) {
				for (int I=0; I<= 6; I += 1) {
					WeekDays[I].ForeColor = value;
				}
			}
		}
	}

	/// <summary>
	/// Define el cursor que aparece cuando se pasa el mouse por un dia.
	/// </summary>
	[
	System.ComponentModel.Description("Cursor que aparece al pasar el mouse por los dias")
	,System.ComponentModel.Category("Appearance")
	]
	public Cursor CursorDay {
		get { return vCursor; }
		set {
			vCursor = value;
		}
	}

	/// <summary>
	/// Define el color de la fuente del titulo de calendario.
	/// </summary>
	[
	System.ComponentModel.Description("Color de la fuente del titulo del calendario")
	,System.ComponentModel.Category("Appearance")
	]
	public Color ColorTitle {
		get { return vColorTitle; }
		set {
			vColorTitle = value;
			lblMes.ForeColor = value;
			lblTitleLeft.ForeColor = value;
			lblTitleRight.ForeColor = value;
		}
	}


	/// <summary>
	/// Color del borde para el dia actual.
	/// </summary>
	[
	System.ComponentModel.Description("Color del borde que indica el dia actual")
	,System.ComponentModel.Category("Appearance")
	]
	public Color ColorToday {
		get {
			return vColorToday;
		}
		set {
			vColorToday = value;
			this.lblHoy.BackColor = value;
		}
	}

	/// <summary>
	/// Color para el borde del control.
	/// </summary>
	[
	System.ComponentModel.Description("Color de los bordes del control")
	,System.ComponentModel.Category("Appearance")
	]
	public Color ColorBorder {
		get {
			return vColorBorder;
		}
		set {
			vColorBorder = value;
			// lblFondo and the two corner labels behind the arrows share this colour.
			this.lblFondo.BackColor = value;
			this.lblTitleRightB.BackColor = value;
			this.lblTitleLeftB.BackColor = value;
		}
	}

	/// <summary>
	/// Define el mes seleccionado de el calendario.
	/// </summary>
	[
	System.ComponentModel.DefaultValue(1)
	,System.ComponentModel.Category("Date")
	,System.ComponentModel.Description("Mes del calendario")
	]
	public int Month {
		get { return vMonth; }
		set {
			// Setting the same month does nothing: no event and no refill.
			if (vMonth != value) {
				vMonth = value;
				// A value outside 1 to 12 is stored as 1 and leaves the title text as it was;
				// MonthChange and the refill still run.
				if (value >= 1 && value <= 12) {
					this.lblMes.Text = CalendarFunctions.GetMonthName(value) + " " + Year;
				} else {
					vMonth = 1;
				}
                if (evMonthChange != null)
                {
                    evMonthChange();
                }
				if (Started) {
					FillDays();
				}
			}
		}
	}

	/// <summary>
	/// Define el año seleccionado en el control.
	/// </summary>
	[
	System.ComponentModel.Description("Año del calendario")
	,System.ComponentModel.Category("Date")
	]
	public int Year {
		get { return vYear; }
		set {
			// Only the title changes; the grid keeps the old year's days until FillDays runs.
			vYear = value;
			lblMes.Text = CalendarFunctions.GetMonthName(Month) + " " + value;
		}
	}

	/// <summary>
	/// Indica si el control resalta con un borde el dia actual.
	/// </summary>
	[
	System.ComponentModel.Description("Indica si se marca con un borde el dia actual.")
	,System.ComponentModel.Category("Date")
	]
	public bool ShowToday {
		get { return vShowToday; }
		set {
			vShowToday = value;
			if (Started) {
				// FillDays sets visibility from this value again, and hides the frame anyway when
				// the shown month is not the current one.
				lblHoy.Visible = value;
			}
		}
	}

	/// <summary>
	/// Tamaño del borde resaltado para marcar el dia actual.
	/// </summary>
	[
	System.ComponentModel.Category("Appearance")
	,System.ComponentModel.Description("Tamaño del borde para el dia actual.")
	]
	public int TodayBorder {
		get { return vTodayBorder; }
		set {
			vTodayBorder = value;
			// size is the current frame width around a 32-px square: a 36-px label gives 2.
			// Setting 4 moves the label by 2 - 4 = -2 on each axis and resizes it to 40, so it
			// stays centred.
			int size = (lblHoy.Size.Height - 32)/2;
			lblHoy.Location = new Point(lblHoy.Location.X + size - value, lblHoy.Location.Y + size - value);
			lblHoy.Size = new Size(32 + value * 2, 32 + value * 2);
		}
	}

	/// <summary>
	/// Define la fuente usada para los dias.
	/// </summary>
	[
	System.ComponentModel.Category("Appearance")
	,System.ComponentModel.Description("Fuente utilizada para mostrar texto en los dias")
	]
	public System.Drawing.Font FontDay {
		get { return vFont; }
		set {
			vFont = value;
			if (Started) {
				// Unlike ColorSelection and CursorDay, the font reaches all 42 cells after
				// start-up.
				for (int I=0; I<= 41; I += 1) {
					Days[I].Font = value;
				}
			}
		}
	}

	[
	System.ComponentModel.Browsable(true)
	]
	public bool Public {
		get { return vPublic; }
		set { vPublic = value; }
	}

	/// <summary>
	/// Diccionario donde se almacenaran todos los tipos de dia.
	/// </summary>
	[
		System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		System.ComponentModel.Category("Date"),
		System.ComponentModel.Description("Diccionario con los cambios realizados en los calendarios.")
	]
	public Dictionary<string, LogCalendar> AllDaysInfo 
    {
        // Returns the dictionary object itself, so entries a caller adds or replaces are read by
        // the next FillDays. It is hidden from designer serialization.
        get { return m_allDaysInfo; }
        set { m_allDaysInfo = value; }
    }

	#region Properties hidded

	[System.ComponentModel.Browsable(false)]
	public new bool AutoScroll {
		// Assignments through these hidden properties are ignored, and reads return the base
		// value.
		get { return base.AutoScroll; }
		set { }
	}

	[System.ComponentModel.Browsable(false)]
	public new Size AutoScrollMargin {
		get { return base.AutoScrollMargin; }
		set { }
	}

	[System.ComponentModel.Browsable(false)]
	public new Size AutoScrollMinSize {
		get { return base.AutoScrollMinSize; }
		set { }
	}

	[System.ComponentModel.Browsable(false)]
	public new System.Drawing.Image BackgroundImage {
		get { return base.BackgroundImage; }
		set { }
	}

	[System.ComponentModel.Browsable(false)]
	public new System.Windows.Forms.ImeMode ImeMode {
		get { return base.ImeMode; }
		set { }
	}

	[System.ComponentModel.Browsable(false)]
	public new RightToLeft RightToLeft {
		get { return base.RightToLeft; }
		set { }
	}

	#endregion

	#region Windows

	/// <summary>
	/// Creates the fixed labels: lblFondo fills 232 x 228 as background and border, lblMes is the
	/// 230-px title, and the two arrow labels sit on 16-px corner labels. Controls added earlier
	/// lie above later ones, so the arrows are added before lblMes and lblFondo to stay on top.
	/// </summary>
	private void InitializeComponent() {
            this.lblHoy = new System.Windows.Forms.Label();
            this.picCursor = new System.Windows.Forms.PictureBox();
            this.lblTitleRight = new System.Windows.Forms.Label();
            this.lblTitleLeftB = new System.Windows.Forms.Label();
            this.lblTitleLeft = new System.Windows.Forms.Label();
            this.lblTitleRightB = new System.Windows.Forms.Label();
            this.lblMes = new System.Windows.Forms.Label();
            this.lblFondo = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picCursor)).BeginInit();
            this.SuspendLayout();
            // 
            // lblHoy
            // 
            this.lblHoy.BackColor = System.Drawing.Color.Red;
            this.lblHoy.Location = new System.Drawing.Point(248, 72);
            this.lblHoy.Name = "lblHoy";
            this.lblHoy.Size = new System.Drawing.Size(36, 36);
            this.lblHoy.TabIndex = 1;
            // 
            // picCursor
            // 
            this.picCursor.Image = global::ZBCommonControls.Properties.Resources.picCurso;
            this.picCursor.Location = new System.Drawing.Point(248, 0);
            this.picCursor.Name = "picCursor";
            this.picCursor.Size = new System.Drawing.Size(64, 64);
            this.picCursor.TabIndex = 3;
            this.picCursor.TabStop = false;
            // 
            // lblTitleRight
            // 
            this.lblTitleRight.BackColor = System.Drawing.Color.Transparent;
            this.lblTitleRight.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblTitleRight.Font = new System.Drawing.Font("Webdings", 11F);
            this.lblTitleRight.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblTitleRight.Location = new System.Drawing.Point(217, 1);
            this.lblTitleRight.Name = "lblTitleRight";
            this.lblTitleRight.Size = new System.Drawing.Size(14, 14);
            this.lblTitleRight.TabIndex = 11;
            this.lblTitleRight.Text = "4";
            this.lblTitleRight.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblTitleRight.Click += new System.EventHandler(this.lblTitleRight_Click);
            // 
            // lblTitleLeftB
            // 
            this.lblTitleLeftB.BackColor = System.Drawing.Color.Turquoise;
            this.lblTitleLeftB.Font = new System.Drawing.Font("Webdings", 9F);
            this.lblTitleLeftB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblTitleLeftB.Location = new System.Drawing.Point(0, 0);
            this.lblTitleLeftB.Name = "lblTitleLeftB";
            this.lblTitleLeftB.Size = new System.Drawing.Size(16, 16);
            this.lblTitleLeftB.TabIndex = 13;
            // 
            // lblTitleLeft
            // 
            this.lblTitleLeft.BackColor = System.Drawing.Color.Transparent;
            this.lblTitleLeft.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblTitleLeft.Font = new System.Drawing.Font("Webdings", 11F);
            this.lblTitleLeft.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblTitleLeft.Location = new System.Drawing.Point(1, 1);
            this.lblTitleLeft.Name = "lblTitleLeft";
            this.lblTitleLeft.Size = new System.Drawing.Size(14, 14);
            this.lblTitleLeft.TabIndex = 14;
            this.lblTitleLeft.Text = "3";
            this.lblTitleLeft.Click += new System.EventHandler(this.lblTitleLeft_Click);
            // 
            // lblTitleRightB
            // 
            this.lblTitleRightB.BackColor = System.Drawing.Color.Turquoise;
            this.lblTitleRightB.Font = new System.Drawing.Font("Webdings", 9F);
            this.lblTitleRightB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblTitleRightB.Location = new System.Drawing.Point(216, 0);
            this.lblTitleRightB.Name = "lblTitleRightB";
            this.lblTitleRightB.Size = new System.Drawing.Size(16, 16);
            this.lblTitleRightB.TabIndex = 15;
            // 
            // lblMes
            // 
            this.lblMes.BackColor = System.Drawing.SystemColors.HotTrack;
            this.lblMes.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.lblMes.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.lblMes.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblMes.Location = new System.Drawing.Point(1, 1);
            this.lblMes.Name = "lblMes";
            this.lblMes.Size = new System.Drawing.Size(230, 14);
            this.lblMes.TabIndex = 16;
            this.lblMes.Text = "Label1";
            this.lblMes.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // lblFondo
            // 
            this.lblFondo.BackColor = System.Drawing.SystemColors.ControlText;
            this.lblFondo.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.lblFondo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblFondo.Location = new System.Drawing.Point(0, 0);
            this.lblFondo.Name = "lblFondo";
            this.lblFondo.Size = new System.Drawing.Size(232, 228);
            this.lblFondo.TabIndex = 17;
            this.lblFondo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Mes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.lblHoy);
            this.Controls.Add(this.lblTitleLeft);
            this.Controls.Add(this.lblTitleRight);
            this.Controls.Add(this.lblTitleLeftB);
            this.Controls.Add(this.picCursor);
            this.Controls.Add(this.lblTitleRightB);
            this.Controls.Add(this.lblMes);
            this.Controls.Add(this.lblFondo);
            this.Name = "Mes";
            this.Size = new System.Drawing.Size(360, 280);
            this.Resize += new System.EventHandler(this.Mes_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.picCursor)).EndInit();
            this.ResumeLayout(false);

	}
	#endregion

}
}
