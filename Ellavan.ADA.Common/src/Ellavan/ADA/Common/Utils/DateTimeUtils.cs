/*
 * Converts between DateTime and several text and integer time encodings: a directory-style
 * timestamp string, an ISO-style string with offset, Windows FILETIME ticks given as text, and
 * 32-bit counts of seconds since the Unix epoch. CompareTimes checks two instants against a
 * tolerance in whole seconds.
 */
using System;
using System.Data.SqlTypes;
using System.Diagnostics;

namespace Ellavan.ADA.Common.Utils
{
    public static class DateTimeUtils
    {
        public static readonly String TicksToDateFormat = "M/d/yyyy hh:mm:ss tt";

        public static String ToActiveDirectoryDateTimeString(DateTime dateTime)
        {
            // The value is formatted as given, without conversion to UTC, so the trailing 'Z' is
            // only a literal; the fraction keeps one digit.
            return dateTime.ToString("yyyyMMddHHmmss.fZ");
        }

        public static DateTime ToSqlISODateTime(this string time)
        {
            // Input must match exactly, with three fraction digits and an offset such as "+02:00".
            // A mismatch throws FormatException, and the parsed value is adjusted to local time.
            return DateTime.ParseExact(time, "yyyy-MM-ddTHH:mm:ss.fffzzz", null);
        }

        public static String TicksToDate(String value)
        {
            try
            {
                // Int64.MaxValue is not converted as ticks; it yields the date one year after
                // SqlDateTime.MinValue instead.
                if (0 == String.Compare("9223372036854775807", value))
                {
                    SqlDateTime min = SqlDateTime.MinValue;
                    DateTime minDateTime = min.Value;
                    DateTime addDateTime = minDateTime.AddYears(1);

                    return addDateTime.ToString(TicksToDateFormat);
                }

                // Read as a UTC FILETIME count of 100-nanosecond intervals. Any parse or range
                // failure lands in the catch, which returns the input text unchanged, so "abc"
                // comes back as "abc".
                Int64 timeTick = Int64.Parse(value);

                DateTime dt = DateTime.FromFileTimeUtc(timeTick);
                return dt.ToString(TicksToDateFormat);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Convert ticks to date. Warning: " + e);
                return value;
            }
        }

        public static bool CompareTimes(DateTime dt1, DateTime dt2, int difference)
        {
            TimeSpan span = new TimeSpan();

            span = (dt1 > dt2) ? dt1 - dt2 : dt2 - dt1;

            // The gap is truncated to whole seconds first: instants 2.9 s apart with difference 2
            // give (int)2.9 = 2 and return true.
            if ((int)span.TotalSeconds <= difference)
                return true;
            else
                return false;
        }

        public static DateTime DWORDToTime(uint time)
        {
            // Seconds are scaled to 100 ns ticks and shifted by the FILETIME value of the Unix
            // epoch; the multiplication runs in long, so any uint fits.
            return DateTime.FromFileTimeUtc(time * 10000000L + 116444736000000000L);
        }

        public static uint TimeToDWORD(DateTime dt)
        {
            // The integer division drops sub-second parts, so an instant 90.7 s after the epoch
            // gives 90.
            return (uint)((dt.ToFileTimeUtc() - 116444736000000000L) / 10000000L);
        }
    }
}
