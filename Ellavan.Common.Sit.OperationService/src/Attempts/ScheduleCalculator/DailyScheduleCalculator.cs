/*
 * Computes run times for a schedule that fires at a fixed time of day. The first run is found in
 * local time and returned in UTC. Later runs step from the previous attempt's expected start by
 * the configured period, and a resurrected attempt keeps its own expected start. Whenever the
 * options or the local UTC offset differ from those stored in the attempt, it starts over from the
 * first-run calculation.
 */
using System;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Helper;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.OperationService.Attempts.ScheduleCalculator
{
    class DailyScheduleCalculator : IScheduleAttemptCalculator<DailyScheduleOptions>
    {
        private readonly IDateTime dateTime;
        private readonly ITimeZoneInfo timeZoneInfo;

        public DailyScheduleCalculator(IDateTime dateTime, ITimeZoneInfo timeZoneInfo = null)
        {
            this.dateTime = dateTime ?? throw new ArgumentNullException("dateTime");
            this.timeZoneInfo = timeZoneInfo ?? SystemTimeZoneInfo.Instance;
        }

        public bool CalculateFirstAttemptInterval(DailyScheduleOptions dailyScheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            var start = default(DateTime);
            var now = this.dateTime.Now;
            // Picks today at DayStartTime if that time has not passed yet, else tomorrow: with
            // DayStartTime 03:00, now 02:10 gives today 03:00, now 10:00 gives tomorrow 03:00, and
            // exactly 03:00 still counts as today.
            var expectedStart = now.TimeOfDay <= dailyScheduleOptions.DayStartTime
                ? (start = now.Date).Add(dailyScheduleOptions.DayStartTime)
                : (start = now.Date.AddDays(1)).Add(dailyScheduleOptions.DayStartTime);

            nextExpectedStart = expectedStart;
            // The interval is measured against local Now because expectedStart is still local
            // here; only after that is the start converted to UTC.
            intervalInMs = DateTimeHelper.GetNextInterval(this.dateTime.Now, nextExpectedStart);
            nextExpectedStart = this.timeZoneInfo.ConvertTimeToUtc(nextExpectedStart);

            return true;
        }

        public bool CalculateNextAttemptInterval(Attempt attempt, DailyScheduleOptions dailyScheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            // A null attempt, or one with no previous schedule attempt, makes both comparisons
            // false and falls back to the first-run path.
            var isActualOptions = dailyScheduleOptions.Equals(attempt?.PreviousScheduleAttempt?.ScheduleOptions);
            var isActualTimeZone = this.timeZoneInfo.Local.BaseUtcOffset.Equals(attempt?.PreviousScheduleAttempt?.TimeZoneUtcOffset);

            if (!isActualOptions || !isActualTimeZone)
                return this.CalculateFirstAttemptInterval(dailyScheduleOptions, out nextExpectedStart, out intervalInMs);

            intervalInMs = DateTimeHelper.GetNextScheduleInterval(this.dateTime.UtcNow, attempt.PreviousScheduleAttempt.ExpectedStart, dailyScheduleOptions.Period, out nextExpectedStart);
            return true;
        }

        public bool CalculateAttemptResurrectionInterval(ScheduleAttempt attempt, DailyScheduleOptions dailyScheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            // Unlike the next-run path, attempt is dereferenced directly here, so it must not be
            // null.
            if (!dailyScheduleOptions.Equals(attempt.ScheduleOptions) || !this.timeZoneInfo.Local.BaseUtcOffset.Equals(attempt.TimeZoneUtcOffset))
                return this.CalculateFirstAttemptInterval(dailyScheduleOptions, out nextExpectedStart, out intervalInMs);

            nextExpectedStart = attempt.ExpectedStart;
            intervalInMs = DateTimeHelper.GetNextInterval(this.dateTime.UtcNow, attempt.ExpectedStart);
            return true;
        }
    }
}
