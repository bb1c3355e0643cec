/*
 * Cuts a time range into at most count consecutive intervals. Each interval lasts the same whole
 * number of seconds, except the last, which always ends exactly at endDate and absorbs the
 * remainder.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.MsGraph
{
    class SplitDateTimeHelperTest
    {
        public static IEnumerable<DateTimeInterval> SplitDateRange(DateTime startDate, DateTime endDate, int count)
        {
            var delta = endDate - startDate;
            var interval = Math.Floor(delta.TotalSeconds / count);

            var startIntervalDate = startDate;
            var endIntervalDate = startDate;
            int i = 0;

            // Example: a 10-second range with count 3 gives a step of floor(10/3) = 3 s. That
            // yields [0,3] and [3,6], the loop stops at i = 2, and the final interval is [6,10].
            // If the range is shorter than count seconds, the step is 0 and count-1 zero-length
            // intervals come before the final one.
            while ((endIntervalDate = startIntervalDate.AddSeconds(interval)) < endDate && i < count - 1)
            {
                yield return new DateTimeInterval(startIntervalDate, endIntervalDate);
                startIntervalDate = endIntervalDate;
                i++;
            }

            yield return new DateTimeInterval(startIntervalDate, endDate);
        }

        internal class DateTimeInterval
        {
            internal DateTimeInterval(DateTime start, DateTime end)
            {
                StartDateTime = start;
                EndDateTime = end;
            }

            public DateTime StartDateTime { get; set; }
            public DateTime EndDateTime { get; set; }
        }
    }
}
