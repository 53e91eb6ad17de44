/*
 * Option sets for backup frequency, backup day within the month, and whether the application is
 * starting or closing.
 */
namespace DB.Enums
{
    public enum BackupFrecuency
    {
        Daily,
        Weekly,
        Monthly
    }

    public enum MomentOfTheMonth
    {
        FirstOfTheMonth,
        EndOfTheMonth,
        HalfwayThroughTheMonth
    }

    public enum ApplicationState
    {
        OnClosing,
        OnStarting
    }
}
