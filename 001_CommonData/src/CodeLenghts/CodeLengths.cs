namespace CommonData.CodeLenghts
{
    /// <summary>
    /// Length of each code column. The default codes of DefaultValues ("00", "01") and the event
    /// codes of SystemEvents ("0000") are sized by these values.
    /// </summary>
    public static class CodeLengths
    {
        public const int EventId = 4;
        public const int WorkdayId = 2;
        public const int CalendarId = 2;
        public const int ProfileId = 2;
        public const int CenterId = 2;
        public const int DepartmentId = 2;
    }
}
