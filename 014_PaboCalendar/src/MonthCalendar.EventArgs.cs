/*
 * Defines the argument types for calendar events: DaySelectedEventArgs carries the picked date in
 * Days, which is set once in its constructor, while the other five classes carry no data beyond
 * EventArgs.
 */
using System;

namespace Pabo.Calendar
{
    /// <summary>
    /// Carries the day picked in the calendar.
    /// </summary>
    public class DaySelectedEventArgs : EventArgs
    {
        public DaySelectedEventArgs(DateTime days)
        {
            Days = days;
        }

        public DateTime Days { get; private set; }
    }

    public class DayClickEventArgs : EventArgs
    {
    }

    public class DayStateChangedEventArgs : EventArgs
    {
    }

    public class DayMouseMoveEventArgs : EventArgs
    {
    }

    public class DayDragDropEventArgs : EventArgs
    {
    }

    public class DayEventArgs : EventArgs
    {
    }
}
