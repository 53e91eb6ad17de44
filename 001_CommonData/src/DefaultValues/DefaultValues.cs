/*
 * Builds default identifiers for enterprise entities, each made only of padding zeros. Each one's
 * length comes from its own CodeLengths entry. The fields are static readonly, so they are
 * computed once when the class is first used.
 */
using CommonData.CodeLenghts;

namespace CommonData.DefaultValues
{
    public static class DefaultValues
    {
        public class Enterprise
        {
            public const char DefaultPaddingChar = '0';
            /// <summary>
            /// Padding an empty string produces exactly n zeros. For example, a WorkdayId length of
            /// 3 gives "000", and a length of 0 gives an empty string.
            /// </summary>
            public static readonly string DefaultWorkday = string.Empty.PadLeft(CodeLengths.WorkdayId, DefaultPaddingChar);
            public static readonly string DefaultCalendar = string.Empty.PadLeft(CodeLengths.CalendarId, DefaultPaddingChar);
            public static readonly string DefaultProfile = string.Empty.PadLeft(CodeLengths.ProfileId, DefaultPaddingChar);
            public static readonly string DefaultCenter = string.Empty.PadLeft(CodeLengths.CenterId, DefaultPaddingChar);
            public static readonly string DefaultDepartment = string.Empty.PadLeft(CodeLengths.DepartmentId, DefaultPaddingChar);
        }
    }
}
