/*
 * Punch state codes. The numbering is not continuous: AccessDenied is 7.
 */
namespace CommonData.Enterprise
{
    public enum InOutState
    {
        Entry = 0,
        MissingExit = 1,
        Exit = 2,
        Unknown = 3,
        AccessDenied=7
    }
}
