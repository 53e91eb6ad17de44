/*
 * Converts values to and from the fixed-format text the databases and INI files keep, parsing
 * numbers and dates with the invariant culture.
 */
using System;
using System.Globalization;

namespace ExtensionMethods
{
    /// <summary>
    /// Conversions between the values and the text the databases store (dates "yyyyMMdd",
    /// times "HHmmss", booleans "1"/"0", version numbers "2.100").
    /// </summary>
    public static class StringExtensions
    {
        public static double ToDouble(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return 0;
            // A comma becomes a point first, so "12,5" gives 12.5; other non-numeric text makes
            // double.Parse throw.
            return double.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        public static DateTime ToDate(this string value)
        {
            DateTime date;
            // On a failed parse TryParseExact leaves date as DateTime.MinValue, which is what bad
            // or null text returns.
            DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            return date;
        }

        public static string ToDatabaseString(this DateTime value)
        {
            return value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string ToDatabaseString(this TimeSpan value, TimeStringFormat format = TimeStringFormat.HoursMinutesSeconds)
        {
            // Hours come from TotalHours cut to an integer, so days fold into them: 1 day 2:05:09
            // gives "2605", then "09" for seconds.
            string text = string.Format("{0:00}{1:00}", (int)value.TotalHours, value.Minutes);
            return format == TimeStringFormat.HoursMinutes ? text : text + value.Seconds.ToString("00");
        }

        public static string ToStringExt(this bool value)
        {
            return value ? "1" : "0";
        }
    }

    public enum TimeStringFormat
    {
        HoursMinutes,
        HoursMinutesSeconds
    }
}

namespace Library.ExtensionMethods
{
    /// <summary>
    /// The INI files keep booleans as "1"/"0".
    /// </summary>
    public static class BoolExtensions
    {
        public static bool ToBool(this string value)
        {
            // Also accepts "true" in any case; null and any other text give false.
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static string ToStringExt(this bool value)
        {
            return value ? "1" : "0";
        }
    }
}
