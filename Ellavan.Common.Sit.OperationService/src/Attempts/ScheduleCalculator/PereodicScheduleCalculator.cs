/*
 * Computes run times for a schedule that repeats at a fixed period in UTC. The first run is one
 * period from now, later runs come from the helper stepping from the attempt's expected start by
 * the period, and a resurrected attempt keeps its stored expected start. A change of options sends
 * every path back to the first-run calculation.
 */
using System;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Helper;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.OperationService.Attempts.ScheduleCalculator
{
    class PereodicScheduleCalculator : IScheduleAttemptCalculator<PereodicScheduleOptions>
    {
        private readonly IDateTime dateTime;

        public PereodicScheduleCalculator(IDateTime dateTime)
        {
            this.dateTime = dateTime ?? throw new ArgumentNullException("dateTime");
        }

        public bool CalculateFirstAttemptInterval(PereodicScheduleOptions scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            var expectedStart = this.dateTime.UtcNow;

            // With Period 15 minutes and UtcNow 12:00, the next start is 12:15 and the interval
            // 900000 ms; the cast assumes the period in milliseconds fits an int, about 24.8 days.
            nextExpectedStart = expectedStart.Add(scheduleOptions.Period);
            intervalInMs = (int)scheduleOptions.Period.TotalMilliseconds;
            return true;
        }

        public bool CalculateNextAttemptInterval(Attempt attempt, PereodicScheduleOptions scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            // A null attempt or a missing previous schedule attempt fails the comparison and
            // restarts from the first run.
            if (!scheduleOptions.Equals(attempt?.PreviousScheduleAttempt?.ScheduleOptions))
                return this.CalculateFirstAttemptInterval(scheduleOptions, out nextExpectedStart, out intervalInMs);

            intervalInMs = DateTimeHelper.GetNextScheduleInterval(this.dateTime.UtcNow, attempt.ExpectedStart, scheduleOptions.Period, out nextExpectedStart);
            return true;
        }

        public bool CalculateAttemptResurrectionInterval(ScheduleAttempt attempt, PereodicScheduleOptions scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            if (!scheduleOptions.Equals(attempt.ScheduleOptions))
                return this.CalculateFirstAttemptInterval(scheduleOptions, out nextExpectedStart, out intervalInMs);

            nextExpectedStart = attempt.ExpectedStart;
            intervalInMs = DateTimeHelper.GetNextInterval(this.dateTime.UtcNow, attempt.ExpectedStart);
            return true;
        }
    }
}
