/*
 * Enums for the automatic backup schedule in DbBackup: trigger moment, frequency and point in the
 * month.
 */
namespace DB.Enums
{
    
    public enum ApplicationState
    {
        OnClosing,
        OnStarting
    }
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
}
