/*
 * Calculator for operations with no schedule: every method reports false with a default start and
 * a zero interval, so no scheduled run is produced. Resurrection reuses the next-run answer.
 */
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using System;

namespace Ellavan.Common.Sit.OperationService.Attempts.ScheduleCalculator
{
    class NoScheduleCalculator : IScheduleAttemptCalculator<NoScheduleOptions>
    {
        public bool CalculateFirstAttemptInterval(NoScheduleOptions scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            nextExpectedStart = default(DateTime);
            intervalInMs = 0;

            return false;
        }

        public bool CalculateNextAttemptInterval(Attempt attempt, NoScheduleOptions scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            nextExpectedStart = default(DateTime);
            intervalInMs = 0;

            return false;
        }

        public bool CalculateAttemptResurrectionInterval(ScheduleAttempt attempt, NoScheduleOptions scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            return CalculateNextAttemptInterval(attempt, scheduleOptions, out nextExpectedStart, out intervalInMs);
        }

        /// <summary>
        /// The calculator holds no state, so one shared instance serves all callers.
        /// </summary>
        private static readonly NoScheduleCalculator instance = new NoScheduleCalculator();
        public static NoScheduleCalculator Instance { get { return instance; } }
    }
}
