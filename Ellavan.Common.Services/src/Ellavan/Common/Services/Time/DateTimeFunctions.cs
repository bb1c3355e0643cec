/*
 * Converts DateTime values to and from Unix-epoch integers, underscore-separated text stamps and
 * ISO 8601 text, and tests two time ranges for overlap. The integer conversions go through Windows
 * FILETIME ticks of 100 ns, subtracting or adding the fixed tick offset of the Unix epoch, then
 * scaling to seconds or milliseconds. Formatting methods whose names say Utc call ToUniversalTime
 * first, while the parsers for those stamps only relabel the result as Utc, so the text is read as
 * already holding UTC.
 */
using System;
using System.Globalization;

// ReSharper disable once CheckNamespace
namespace Ellavan.Common.Services.Time
{
    public static partial class DateTimeFunctions
    {
        /// <summary>
        /// Fields are not zero-padded and there are no fractional seconds, so month 5 prints as 5,
        /// not 05; parsing must use this same format.
        /// </summary>
        public const string UnderscoreDateTimeFormat = "yyyy_M_d_H_m_s";
        /// <summary>
        /// Two-digit padded fields and whole seconds only.
        /// </summary>
        public const string UnderscoreDateTimeFormatWithoutMs = "yyyy_MM_dd_HH_mm_ss";
        /// <summary>
        /// fffff keeps five fractional digits, a resolution of 10 microseconds.
        /// </summary>
        public const string FullUnderscoreDateTimeFormat = "yyyy_MM_dd_HH_mm_ss_fffff";

        /// <summary>
        /// Windows file time minimum value (01 Jan 1601)
        /// </summary>
        public static readonly DateTime Win32FileTimeMinValue = new DateTime(1601, 1, 1);

        /// <summary>
        /// Same as DateTime.MinValue but having DateTimeKind as UTC instead of Unspecified.
        /// </summary>
        public static readonly DateTime MinValueUtc = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

        /// <summary>
        /// The uint cast only holds instants from the epoch up to 2^32 - 1 seconds later; values
        /// outside that wrap. Example: one day after the epoch is 864000000000 ticks, and dividing
        /// by 10^7 gives 86400.
        /// </summary>
        public static uint TimeToDWORD(DateTime dt)
        {
            // в FILETIME - количество 100-наносекундных интервалов с 01.01.1601, надо: количество секунд с 01.01.1970
            return (uint) ((dt.ToFileTimeUtc() - 116444736000000000) / 10000000);
        }

        /// <summary>
        /// Inverse of TimeToDWORD: the seconds are widened to long before multiplying by 10^7, so
        /// 86400 maps back to one day after the epoch in UTC.
        /// </summary>
        public static DateTime DWORDToTime(uint time)
        {
            return DateTime.FromFileTimeUtc(time * 10000000L + 116444736000000000L);
        }

        /// <summary>
        /// Milliseconds since the epoch; integer division truncates toward zero and drops
        /// sub-millisecond parts.
        /// </summary>
        public static long TimeToLONG64(DateTime dt)
        {
            return (dt.ToFileTimeUtc() - 116444736000000000) / 10000;
        }

        public static DateTime LONG64ToTime(long time)
        {
            // Values below 0xFFFFFFFF are taken as seconds and scaled to milliseconds, larger ones
            // as milliseconds already; 86400 becomes 86400000 ms, one day, and a true millisecond
            // count below the threshold is also read as seconds.
            if (time < 0xFFFFFFFF)
            {
                time *= 1000;
            }

            // Milliseconds times 10000 gives 100 ns ticks, and the epoch offset turns them into a
            // FILETIME.
            return DateTime.FromFileTimeUtc(time * 10000L + 116444736000000000L);
        }

        public static string DateTimeToUtcUnderscoreString(this DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString(UnderscoreDateTimeFormat);
        }

        public static string DateTimeToUtcUnderscoreStringWithoutMs(this DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString(UnderscoreDateTimeFormatWithoutMs);
        }

        /// <summary>
        /// No UTC conversion: the value's own clock time is written.
        /// </summary>
        public static string DateTimeToUnderscoreString(this DateTime dateTime)
        {
            return dateTime.ToString(UnderscoreDateTimeFormat);
        }

        public static bool TryParseUtcUnderscoreStringToDateTime(string dateTime, out DateTime result)
        {
            if (DateTime.TryParseExact(dateTime, UnderscoreDateTimeFormat, null, DateTimeStyles.None, out result))
            {
                // Parsed with the current culture (null provider) and no conversion; only the Kind
                // is relabeled as Utc.
                result = DateTime.SpecifyKind(result, DateTimeKind.Utc);
                return true;
            }

            return false;
        }

        public static DateTime UtcUnderscoreStringWithoutMsToDateTime(string dateTime)
        {
            // ParseExact throws FormatException when the text does not match the format exactly.
            return DateTime.SpecifyKind(
                DateTime.ParseExact(dateTime, UnderscoreDateTimeFormatWithoutMs, null), DateTimeKind.Utc);
        }

        public static DateTime UtcUnderscoreStringToDateTime(string dateTime)
        {
            return DateTime.SpecifyKind(
                DateTime.ParseExact(dateTime, UnderscoreDateTimeFormat, null), DateTimeKind.Utc);
        }

        public static string DateTimeToUtcFullUnderscoreString(this DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString(FullUnderscoreDateTimeFormat);
        }

        public static DateTime FullUtcUnderscoreStringToDateTime(string dateTime)
        {
            return DateTime.SpecifyKind(
                DateTime.ParseExact(dateTime, FullUnderscoreDateTimeFormat, null), DateTimeKind.Utc);
        }

        public static bool TryParseFullUtcUnderscoreString(string dateTime, out DateTime resultDateTime)
        {
            if (DateTime.TryParseExact(dateTime, FullUnderscoreDateTimeFormat, null, DateTimeStyles.AdjustToUniversal,
                    out resultDateTime))
            {
                resultDateTime = DateTime.SpecifyKind(resultDateTime, DateTimeKind.Utc);
                return true;
            }

            return false;
        }

        // results as 2015-05-12T14:01:21Z
        // //https://msdn.microsoft.com/en-us/library/ee372288.aspx
        public static string DateTimeToIso8601String(DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString(Iso8601DateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parse string 2015-05-12T14:01:21Z to DateTime UTC
        /// </summary>
        /// <param name="value"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryParceIso8601String(string value, out DateTime result)
        {
            // RoundtripKind takes the Kind from the text; ToUniversalTime then leaves a Utc result
            // unchanged and converts a Local or Unspecified one from local time.
            string[] formats = { Iso8601DateTimeFormat };
            DateTime res;
            if (
                DateTime.TryParseExact(value, formats, null, DateTimeStyles.RoundtripKind, out res))
            {
                result = res.ToUniversalTime();
                return true;
            }
            else
            {
                // On failure the out value is DateTime.MinValue, with Kind Unspecified.
                result = DateTime.MinValue;
                return false;
            }
        }

        // intervals
        /// <summary>
        /// Checks if two ranges are intersect
        /// </summary>
        /// <param name="start1"></param>
        /// <param name="end1"></param>
        /// <param name="start2"></param>
        /// <param name="end2"></param>
        /// <returns></returns>
        public static bool IsInRange(DateTime start1, DateTime end1, DateTime start2, DateTime end2)
        {
            // True when the second range's start or end falls inside the first, or the second
            // covers the first; ends are inclusive, so ranges touching at one instant, such as 10
            // to 20 and 20 to 30, overlap. Each start is expected not to be after its end.
            if (start2 >= start1 && start2 <= end1 || end2 >= start1 && end2 <= end1 ||
                start2 <= start1 && end2 >= end1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
