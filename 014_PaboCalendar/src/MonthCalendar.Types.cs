/*
 * Declares the calendar's shared enums and event handler types. The internal enums name calendar
 * regions and button states. The public ones choose a border or today colour, short or long day
 * format, a label or up-down box for the year, and single or double click. The delegates give
 * handler signatures for day, date-item, drag-drop, selection, mouse-move, click and state-change
 * events. WeekCallBack maps a date to an int.
 */
using System;
using System.Windows.Forms;
using Pabo.Calendar.Idioma;

namespace Pabo.Calendar
{
    internal enum mcCalendarRegion
    {
        None,
        Day,
        Header,
        Footer,
        Weekdays,
        Weeknumbers,
        Month
    }

    public enum mcCalendarColor
    {
        Border,
        Today
    }

    public enum mcDayFormat
    {
        Short,
        Long
    }

    public enum YearDisplayMode
    {
        Label,
        UpDownBox
    }

    public enum mcClickMode
    {
        Single,
        Double
    }

    internal enum ButtonState
    {
        Normal,
        Hot,
        Pushed
    }

    public delegate void DayEventHandler(object sender, DayEventArgs e);
    public delegate void DateItemEventHandler(object sender, EventArgs e);
    public delegate void DayDragDropEventHandler(object sender, DayDragDropEventArgs e);
    public delegate void DaySelectedEventHandler(object sender, DaySelectedEventArgs e);
    public delegate void DayMouseMoveEventHandler(object sender, DayMouseMoveEventArgs e);
    public delegate void DayClickEventHandler(object sender, DayClickEventArgs e);
    public delegate void DayStateChangedEventHandler(object sender, DayStateChangedEventArgs e);
    public delegate int WeekCallBack(DateTime time);

}
