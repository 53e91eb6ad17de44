/*
 * Shared default event codes and device configuration keys. Most event defaults are copied from
 * the system event codes. The work code is instead built by padding to the configured event id
 * length, so it changes if that length changes.
 */
using CommonData.CodeLenghts;

namespace CommonData.Constants
{
    public static class Constants
    {
        public static class DefaultValues
        {
            /// <summary>
            /// A single "0" is left-padded with zeros to CodeLengths.EventId characters. For
            /// example, a length of 4 gives "0000", which matches SystemEvents.Work. A length of 1
            /// or less leaves the string as "0".
            /// </summary>
            public static readonly string Work = "0".PadLeft(CodeLengths.EventId, '0');
            /// <summary>
            /// Enterprise resolves to CommonData.Enterprise, so these fields copy the S-prefixed
            /// SystemEvents constants.
            /// </summary>
            public static readonly string EarlyEntry = Enterprise.SystemEvents.EarlyEntry;
            public static readonly string LateEntry = Enterprise.SystemEvents.LateEntry;
            public static readonly string LackWorkingHours = Enterprise.SystemEvents.LackTime;
            public static readonly string UnjustifiedAbsendce = Enterprise.SystemEvents.InjustifiedAbsence;
            public static readonly string ExtraHours = Enterprise.SystemEvents.Overtime;
            public static readonly string TimeExcess1 = Enterprise.SystemEvents.TimeExcess1;
            public static readonly string TimeExcess2 = Enterprise.SystemEvents.TimeExcess2;
            public static readonly string TimeExcess3 = Enterprise.SystemEvents.TimeExcess3;
            public static readonly string TimeExcess4 = Enterprise.SystemEvents.TimeExcess4;
            public static readonly string ManualCheck = "###";
            /// <summary>
            /// This is the hard limit of face templates per user
            /// </summary>
            public static readonly int NumberOfFaceTemplates = 12;
        }

        /// <summary>
        /// Control constants for the device configuration
        /// </summary>
        public static class DeviceConfigurationOptions
        {
            /// <summary>
            /// Option name as the device configuration expects it, so its spelling must stay exact.
            /// </summary>
            public static readonly string UserValidTimeFun = "UserValidTimeFun";
        }
    }
}
