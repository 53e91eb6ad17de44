/*
 * Outcomes of storing a punch. The values are implicit, starting at zero.
 */
namespace CommonData.Enterprise
{
    public enum SavePunchResult
    {
        Saved,
        AlreadyInDB,
        EmployeeNotExists,
        Mismatch,
        DBError,
        InvalidDateTime,
        EmployeeLimitReached
    }
}
