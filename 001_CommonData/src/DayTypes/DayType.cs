/*
 * Classifies a calendar day. Error is -1 and Holiday is zero.
 */
namespace CommonData.DayTypes
{
    public enum DayType
    {
        Error = -1,
        Holiday = 0,
        WorkingDay = 1,
        Conditional = 2,
        Invalid = 3,
    }
}
