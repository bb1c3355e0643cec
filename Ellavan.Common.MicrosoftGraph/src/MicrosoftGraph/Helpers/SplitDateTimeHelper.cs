/*
 * Splits a date range into at most chunks back-to-back intervals, yielded lazily, each one
 * starting where the previous one ended.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.MicrosoftGraph.Helpers
{
    public class SplitDateTimeHelper
    {
        public static IEnumerable<DateTimeInterval> SplitDateRange(DateTime start, DateTime end, int chunks)
        {
            TimeSpan ts = end - start;
            // Segment width is floored to whole seconds, so 10 seconds in 3 chunks gives 3-second
            // segments.
            var segment = Math.Floor(ts.TotalSeconds / chunks);
            var i = 0;
            var dt = start;
            for (; dt.AddSeconds(segment) < end && i < chunks - 1; dt = dt.AddSeconds(segment), i++)
            {
                yield return new DateTimeInterval(dt, dt.AddSeconds(segment));
            }

            // The last interval runs to end and takes the remainder: in that case the loop yields
            // 0 to 3 and 3 to 6 seconds, then this yields 6 to 10.
            yield return new DateTimeInterval(dt, end);
        }

        public class DateTimeInterval
        {
            internal DateTimeInterval(DateTime start, DateTime end)
            {
                StartDateTime = start;
                EndDateTime = end;
            }
            DateTime startDateTime;
            DateTime endDateTime;

            public DateTime StartDateTime { get => startDateTime; set => startDateTime = value; }
            public DateTime EndDateTime { get => endDateTime; set => endDateTime = value; }
        }

    }
}
