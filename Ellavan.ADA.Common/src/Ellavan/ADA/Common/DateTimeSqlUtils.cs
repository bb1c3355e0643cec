/*
 * Turns a decimal string of Windows file-time ticks into a date string in
 * DateTimeUtils.TicksToDateFormat for SQL use. Parsing, range checks and conversion run in that
 * order; each failure logs a trace message and yields an empty string with false, while dates
 * beyond MaxSqlDate are clamped to MaxSqlDateString and count as success.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common
{
    public class DateTimeSqlUtils
    {
        /// <summary>
        /// Bounds checked before DateTime.FromFileTimeUtc, so out-of-range ticks are handled by
        /// explicit branches instead of by the exception handler.
        /// </summary>
        public static long MinFileTimeDateTicks = 0L;
        public static long MaxFileTimeDateTicks = 2650467743999999999L;
        public static DateTime MaxSqlDate = new DateTime(4600, 01, 01, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Computed once during type initialisation from MaxSqlDate; assigning MaxSqlDate later
        /// through its public field leaves this string as it was.
        /// </summary>
        public static string MaxSqlDateString = MaxSqlDate.ToString(DateTimeUtils.TicksToDateFormat);

        public static bool TryParseTicksToSqlDate(string value, out string result)
        {
            long ticks;
            // Rejects null, empty, non-numeric text and values outside the long range; null is
            // logged as an empty string.
            if (!long.TryParse(value, out ticks))
            {
                Trace.TraceWarning("Cannot parse ticks: " + (value ?? string.Empty) + ". Empty string will returned");
                result = string.Empty;
                return false;
            }

            DateTime date;
            if (!TryConvertTicksToDate(ticks, out date))
            {
                result = string.Empty;
                return false;
            }

            // Ticks above MaxFileTimeDateTicks already come back as exactly MaxSqlDate, which is
            // not greater, so they are formatted here and give the same text as MaxSqlDateString.
            if (date > MaxSqlDate)
            {
                Trace.TraceWarning("Date " + (value ?? string.Empty) + " is greater than maximum sql date (to be more precise, 9999-12-31 23:59:59.997). Date changed to " + MaxSqlDateString + ". Correct value is " + MaxSqlDateString);
                result = MaxSqlDateString;
                return true;
            }

            result = date.ToString(DateTimeUtils.TicksToDateFormat);
            return true;
        }

        private static bool TryConvertTicksToDate(long ticks, out DateTime date)
        {
            try
            {
                // Negative ticks map to DateTime.MinValue with false, so the caller returns an
                // empty string rather than a date.
                if (ticks < MinFileTimeDateTicks)
                {
                    Trace.TraceWarning("Date " + string.Format("Datetime in filetime={0} less than minimum filetime({1}). Assuming 'infinity' time and returns DateTime.MinValue", MinFileTimeDateTicks, ticks.ToString()));
                    date = DateTime.MinValue;
                    return false;
                }
                else if (ticks > MaxFileTimeDateTicks)
                {
                    Trace.TraceWarning("Date " + string.Format("Datetie in filetime={0} is greater than maximum filetime ({1}). Assuming 'infinity' time; returing DateTime = " + MaxSqlDateString, ticks.ToString(), MaxFileTimeDateTicks) +
                                       ". To be more precise, returned date is not exact correspondence to MaxFileTimeDateString and is equal to " + MaxSqlDateString);
                    // Ticks above the upper bound count as success with MaxSqlDate as the value,
                    // unlike the negative case.
                    date = MaxSqlDate;
                    return true;
                }
                else
                {
                    date = DateTime.FromFileTimeUtc(ticks);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the conversion is logged and reported as failure with
                // DateTime.MinValue.
                Trace.TraceError("Cannot convert ticks " + ticks.ToString() + " to date. Exception: " + ex.ToString());
                date = DateTime.MinValue;
                return false;
            }
        }
    }
}
