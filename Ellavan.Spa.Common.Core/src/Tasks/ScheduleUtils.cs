/*
 * Computes data collection times: the first occurrence of a daily start time at or after now, and
 * the next slot on a fixed interval grid anchored at that first time.
 */
using System;

namespace Ellavan.Spa.Common.Core.Tasks
{
    public static class ScheduleUtils
    {
        public static DateTime GetFirstDataCollectionTime(DateTime currentTime, TimeSpan startTime)
        {
            if (currentTime.TimeOfDay > startTime)
            {
                currentTime = currentTime.AddDays(1);
            }
            return currentTime.Date + startTime;
        }

        public static DateTime GetNextDataCollectionTime(DateTime currentTime, DateTime firstStartDataCollectionTime, TimeSpan interval)
        {
            if (currentTime < firstStartDataCollectionTime)
            {
                return firstStartDataCollectionTime;
            }
            var delta = currentTime - firstStartDataCollectionTime;
            // Worked example: first 02:00, interval 1h, now 04:30 gives floor(2.5)+1 = 3 slots, so
            // 05:00; now exactly 04:00 also gives 05:00, since the result is always strictly after
            // now.
            return firstStartDataCollectionTime.AddSeconds((((long)(delta.TotalSeconds / interval.TotalSeconds)) + 1) * interval.TotalSeconds);
        }
    }
}
