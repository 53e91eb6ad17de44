using System;
using System.Globalization;
using ExtensionMethods;

namespace Utils
{
    /// <summary>
    /// Conversiones entre los textos de la base de datos (fechas "yyyyMMdd", horas "HHmmss",
    /// booleanos "1"/"0"), los valores y los textos que se muestran (Miscelanea.DateFormat, "HH:mm:ss").
    /// </summary>
    public static class Conversor
    {
        /// <summary>
        /// A text that is not an integer gives 0.
        /// </summary>
        public static int StringToInt(string value)
        {
            int result;
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return result;
        }

        public static string BoolToString(bool value)
        {
            return value.ToStringExt();
        }

        public static string DateToString(DateTime date)
        {
            return date.ToDatabaseString();
        }

        public static string DateToString(DateTime date, string format)
        {
            return date.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string TimeToString(TimeSpan time)
        {
            return TimeToString(time, true);
        }

        public static string TimeToString(TimeSpan time, bool seconds)
        {
            return time.ToDatabaseString(seconds ? TimeStringFormat.HoursMinutesSeconds : TimeStringFormat.HoursMinutes);
        }

        /// <summary>
        /// "yyyyMMdd"; a text that is not a date gives DateTime.MinValue.
        /// </summary>
        public static DateTime StringToDate(string value)
        {
            return value.ToDate();
        }

        /// <summary>
        /// "HHmmss", or "HHmm" without seconds; a text that is not a time gives zero.
        /// </summary>
        public static TimeSpan StringToTime(string value, bool seconds)
        {
            TimeSpan time;
            TimeSpan.TryParseExact(value, seconds ? "hhmmss" : "hhmm", CultureInfo.InvariantCulture, out time);
            return time;
        }

        public static DateTime StringToDateTime(string date, string time)
        {
            return MergeDateTime(StringToDate(date), StringToTime(time, true));
        }

        public static DateTime MergeDateTime(DateTime date, TimeSpan time)
        {
            return date.Date.Add(time);
        }

        /// <summary>
        /// "yyyyMMdd" to the date format shown to the user.
        /// </summary>
        public static string ToDateFormat(string value)
        {
            return DateToString(StringToDate(value), Utility.Idioma.Miscelanea.DateFormat);
        }

        /// <summary>
        /// Shown date back to "yyyyMMdd".
        /// </summary>
        public static string FromDateFormat(string value)
        {
            DateTime date;
            DateTime.TryParseExact(value, Utility.Idioma.Miscelanea.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            return DateToString(date);
        }

        /// <summary>
        /// "HHmmss" to "HH:mm:ss".
        /// </summary>
        public static string ToTimeFormat(string value)
        {
            return ToTimeFormat(value, true);
        }

        /// <summary>
        /// "HHmmss" to "HH:mm:ss", or "HHmm" to "HH:mm" without seconds.
        /// </summary>
        public static string ToTimeFormat(string value, bool seconds)
        {
            return StringToTime(value, seconds).ToString(seconds ? @"hh\:mm\:ss" : @"hh\:mm");
        }

        /// <summary>
        /// Shown time ("HH:mm:ss" or "HH:mm") back to "HHmmss" or "HHmm".
        /// </summary>
        public static string FromTimeFormat(string value)
        {
            return value.Replace(":", string.Empty);
        }
    }
}
