/*
 * Wraps any schedule calculator and logs each call's outcome. Every method forwards to the target
 * first and then passes the return value, the inputs and the out values to the log, so the entry
 * records exactly what the caller receives. If the target throws, nothing is logged and the
 * exception reaches the caller unchanged.
 */
using System;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;

namespace Ellavan.Common.Sit.OperationService.Attempts.ScheduleCalculator.Decorator
{
    class ScheduleAttemptCalculatorLogDecorator<T> : IScheduleAttemptCalculator<T> where T : ScheduleOptions
    {
        private readonly IScheduleAttemptCalculator<T> target;
        private readonly OperationServiceCore.ILog log;

        /// <summary>
        /// Both dependencies are required; a null one throws ArgumentNullException at construction
        /// instead of at the first call.
        /// </summary>
        public ScheduleAttemptCalculatorLogDecorator(IScheduleAttemptCalculator<T> target, OperationServiceCore.ILog log)
        {
            this.target = target ?? throw new ArgumentNullException("target");
            this.log = log ?? throw new ArgumentNullException("log");
        }

        public bool CalculateFirstAttemptInterval(T scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            var result = this.target.CalculateFirstAttemptInterval(scheduleOptions, out nextExpectedStart, out intervalInMs);
            // Logging comes after the call because the out parameters are only assigned by the
            // target.
            this.log.ScheduleCalculateFirstAttemptIntervalResult(result, scheduleOptions, nextExpectedStart, intervalInMs);
            return result;
        }

        public bool CalculateNextAttemptInterval(Attempt attempt, T scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            var result = this.target.CalculateNextAttemptInterval(attempt, scheduleOptions, out nextExpectedStart, out intervalInMs);
            this.log.ScheduleCalculateNextAttemptIntervalResult(result, attempt, scheduleOptions, nextExpectedStart, intervalInMs);
            return result;
        }

        public bool CalculateAttemptResurrectionInterval(ScheduleAttempt attempt, T scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            var result = this.target.CalculateAttemptResurrectionInterval(attempt, scheduleOptions, out nextExpectedStart, out intervalInMs);
            this.log.ScheduleCalculateAttemptResurrectionIntervalResult(result, attempt, scheduleOptions, nextExpectedStart, intervalInMs);
            return result;
        }
    }
}
