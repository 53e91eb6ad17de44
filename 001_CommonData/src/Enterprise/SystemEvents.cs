/*
 * Four-character event codes. Work is all zeros, and generated events run from S001 to S009.
 * Constants.DefaultValues reads these, so changing one here changes those defaults too.
 */
namespace CommonData.Enterprise
{
    public static class SystemEvents
    {
        public const string Work = "0000";
        public const string EarlyEntry = "S001";
        public const string LateEntry = "S002";
        public const string LackTime = "S003";
        public const string InjustifiedAbsence = "S004";
        public const string Overtime = "S005";
        public const string TimeExcess1 = "S006";
        public const string TimeExcess2 = "S007";
        public const string TimeExcess3 = "S008";
        public const string TimeExcess4 = "S009";
    }
}
