/*
 * Decodes a logon-hours value, given as a hex string or as raw bytes, into a LogonHours whose
 * Permitted and Denied lists together cover all 168 hours of the week. Parse(string) turns
 * character pairs into bytes, Parse(byte[]) rotates the bytes by one and reads each bit as an
 * hour, and MapTimesToIntervals joins consecutive hours into intervals.
 */
namespace Ellavan.ADA.Common
{
    using Ellavan.Common.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class LogonHoursParser
    {
        /// <summary>
        /// Null or empty input counts as permitted anytime and is not parsed.
        /// </summary>
        public static string ParseAnyToString(string value)
        {
            return string.IsNullOrEmpty(value) ? LogonHours.LogonPermittedAnytimeValue : Parse(value).ToString();
        }

        public static LogonHours Parse(string value)
        {
            ThrowHelper.ThrowIfNullOrEmpty(value, "value");
            // Each even index starts a two-character pair whose characters are swapped before hex
            // parsing, so 'A1' becomes 0x1A, or 26; an odd length or non-hex characters make it
            // throw.
            return
                Parse(
                    Enumerable.Range(0, value.Length).
                        Where(
                            i => (i & 1) == 0).
                        Select(i =>
                               {
                                   char[] twoChars = value.Substring(i, 2).ToCharArray();

                                   char[] reversedString = twoChars;
                                   
                                   // reversedString is the same array as twoChars, so the reverse
                                   // happens in place.
                                   Array.Reverse(reversedString);
                                   
                                   return Convert.ToByte(new string(reversedString), 16);
                               }).ToArray());
        }

        public static LogonHours Parse(byte[] value)
        {
            ThrowHelper.ThrowIfNull(value, "value");

            LogonHours retVal = new LogonHours();
            // Works on a copy; an empty array throws at the first index.
            byte[] timesArray = value.ToArray();
            byte temp = timesArray[0];
            // Moves the first byte to the end, so [b0, b1, b2, b3] becomes [b1, b2, b3, b0]; the
            // assignment below then stores b0 there again.
            for (int i = 1; i < timesArray.Length; ++i)
            {
                byte x = timesArray[i - 1];
                timesArray[i - 1] = timesArray[i];
                timesArray[i] = x;
            }
            timesArray[timesArray.Length - 1] = temp;

            List<KeyValuePair<DayOfWeek, TimeSpan>> permittedBits = new List<KeyValuePair<DayOfWeek, TimeSpan>>();
            List<KeyValuePair<DayOfWeek, TimeSpan>> deniedBits = new List<KeyValuePair<DayOfWeek, TimeSpan>>();
            // Reads 21 bytes, three per day with index 0 as Sunday; fewer bytes throw and extra
            // bytes are ignored. Bit k of byte j, low bit first, is hour j * 8 + k, so 0x01 at
            // index 3 permits Monday 00:00 and denies 01:00 to 07:00.
            for (int i = 0; i < 7; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    byte timeByte = timesArray[i * 3 + j];
                    int and = 0;
                    for (int bit = 1; bit < 255; bit <<= 1)
                    {
                        if ((timeByte & bit) > 0)
                        {
                            // logon permitted
                            permittedBits.Add(new KeyValuePair<DayOfWeek, TimeSpan>((DayOfWeek)i, TimeSpan.FromHours(j * 8 + and)));
                        }
                        else
                        {
                            // logon denied
                            deniedBits.Add(new KeyValuePair<DayOfWeek, TimeSpan>((DayOfWeek)i, TimeSpan.FromHours(j * 8 + and)));
                        }

                        ++and;
                    }
                }
            }

            if (CollectionHelpers.HasItems(permittedBits))
                retVal.Permitted.AddRange(MapTimesToIntervals(permittedBits));

            if (CollectionHelpers.HasItems(deniedBits))
                retVal.Denied.AddRange(MapTimesToIntervals(deniedBits));

            return retVal;
        }

        /// <summary>
        /// Expects entries ordered by day then hour, as Parse adds them. An hour extends the
        /// previous interval when it equals that interval's To on the same day, else it opens a
        /// one-hour interval, so Monday 8, 9 and 10 give 08:00–11:00. Hour 23 ends at 00:00 through
        /// % 24, so intervals never cross midnight.
        /// </summary>
        private static IEnumerable<LogonHoursInterval> MapTimesToIntervals(List<KeyValuePair<DayOfWeek, TimeSpan>> permittedBits)
        {
            List<LogonHoursInterval> logonHoursIntervals = new List<LogonHoursInterval>();
            if (!CollectionHelpers.HasItems(permittedBits))
                return logonHoursIntervals;
            LogonHoursInterval intervalPrevious = null;

            TimeSpan delta = TimeSpan.FromHours(1);
            foreach (var dayGroup in permittedBits.GroupBy(x => x.Key))
            {
                foreach (var hourOfDay in dayGroup)
                {
                    if (intervalPrevious == null)
                    {
                        intervalPrevious =
                            new LogonHoursInterval(
                                hourOfDay.Key, hourOfDay.Value, TimeSpan.FromHours((hourOfDay.Value.Hours + delta.Hours) % 24));
                        logonHoursIntervals.Add(intervalPrevious);
                    }
                    else
                    {
                        if (intervalPrevious.To == hourOfDay.Value && intervalPrevious.DayOfWeek == hourOfDay.Key)
                        {
                            intervalPrevious.To =
                                TimeSpan.FromHours((hourOfDay.Value.Hours + delta.Hours) % 24);
                        }
                        else
                        {
                            intervalPrevious = new LogonHoursInterval(
                                hourOfDay.Key, hourOfDay.Value,
                                TimeSpan.FromHours((hourOfDay.Value.Hours + delta.Hours) % 24));
                            logonHoursIntervals.Add(intervalPrevious);
                        }
                    }
                }
            }

            return logonHoursIntervals;
        }
    }
}
