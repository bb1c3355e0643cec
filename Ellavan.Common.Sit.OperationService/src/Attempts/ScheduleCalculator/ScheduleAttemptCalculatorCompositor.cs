/*
 * Routes each calculation to the calculator for the runtime type of the schedule options, so
 * callers can work with the base ScheduleOptions type. Each of the three methods tries the
 * no-schedule, daily and periodic types in that order with an as cast, and forwards the attempt
 * and out parameters unchanged to the first match. Null options fail all three casts and end in
 * ArgumentNullException; any other subclass ends in ArgumentException naming its full type. The
 * methods are explicit interface implementations, so they can only be called through
 * IScheduleAttemptCalculator<ScheduleOptions>.
 */
using System;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.OperationService.Attempts.ScheduleCalculator
{
    class ScheduleAttemptCalculatorCompositor : IScheduleAttemptCalculator<ScheduleOptions>
    {
        private readonly IDateTime dateTime;
        private readonly IScheduleAttemptCalculator<NoScheduleOptions> noSchedulesAttemptCalculator;
        private readonly IScheduleAttemptCalculator<DailyScheduleOptions> dailyScheduleAttemptCalculator;
        private readonly IScheduleAttemptCalculator<PereodicScheduleOptions> periodicScheduleAttemptCalculator;
        private bool disposed;

        /// <summary>
        /// Only dateTime is checked for null; the three calculators are stored as given and are
        /// used only when options of their type arrive.
        /// </summary>
        public ScheduleAttemptCalculatorCompositor(
            IDateTime dateTime,
            IScheduleAttemptCalculator<NoScheduleOptions> noSchedulesAttemptCalculator,
            IScheduleAttemptCalculator<DailyScheduleOptions> dailyScheduleAttemptCalculator,
            IScheduleAttemptCalculator<PereodicScheduleOptions> periodicScheduleAttemptCalculator)
        {
            this.dateTime = dateTime ?? throw new ArgumentNullException("dateTime");
            this.noSchedulesAttemptCalculator = noSchedulesAttemptCalculator;
            this.dailyScheduleAttemptCalculator = dailyScheduleAttemptCalculator;
            this.periodicScheduleAttemptCalculator = periodicScheduleAttemptCalculator;
        }

        bool IScheduleAttemptCalculator<ScheduleOptions>.CalculateFirstAttemptInterval(ScheduleOptions scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            // Order matters for inheritance: an options type derived from one of these three goes
            // to the first base type it matches.
            var noSchedulesOptions = scheduleOptions as NoScheduleOptions;
            if (noSchedulesOptions != null)
                return this.noSchedulesAttemptCalculator.CalculateFirstAttemptInterval(noSchedulesOptions, out nextExpectedStart, out intervalInMs);

            var dailyScheduleOptions = scheduleOptions as DailyScheduleOptions;
            if (dailyScheduleOptions != null)
                return this.dailyScheduleAttemptCalculator.CalculateFirstAttemptInterval(dailyScheduleOptions, out nextExpectedStart, out intervalInMs);

            var periodicScheduleOptions = scheduleOptions as PereodicScheduleOptions;
            if (periodicScheduleOptions != null)
                return this.periodicScheduleAttemptCalculator.CalculateFirstAttemptInterval(periodicScheduleOptions, out nextExpectedStart, out intervalInMs);

            // The null check can sit after the casts because as on null yields null, so null
            // reaches this point without touching any calculator.
            if (scheduleOptions == null)
                throw new ArgumentNullException("scheduleOptions");

            // A new options type needs a new branch in each of the three methods; otherwise it
            // lands here.
            throw new ArgumentException($"Schedule options type {scheduleOptions.GetType().FullName} is not supported.", "scheduleOptions");
        }

        bool IScheduleAttemptCalculator<ScheduleOptions>.CalculateNextAttemptInterval(Attempt attempt, ScheduleOptions scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            // Same dispatch as the first-run method; the attempt is passed through as is, so each
            // calculator handles a null attempt in its own way.
            var noSchedulesOptions = scheduleOptions as NoScheduleOptions;
            if (noSchedulesOptions != null)
                return this.noSchedulesAttemptCalculator.CalculateNextAttemptInterval(attempt, noSchedulesOptions, out nextExpectedStart, out intervalInMs);

            var dailyScheduleOptions = scheduleOptions as DailyScheduleOptions;
            if (dailyScheduleOptions != null)
                return this.dailyScheduleAttemptCalculator.CalculateNextAttemptInterval(attempt, dailyScheduleOptions, out nextExpectedStart, out intervalInMs);

            var periodicScheduleOptions = scheduleOptions as PereodicScheduleOptions;
            if (periodicScheduleOptions != null)
                return this.periodicScheduleAttemptCalculator.CalculateNextAttemptInterval(attempt, periodicScheduleOptions, out nextExpectedStart, out intervalInMs);

            if (scheduleOptions == null)
                throw new ArgumentNullException("scheduleOptions");

            throw new ArgumentException($"Schedule options type {scheduleOptions.GetType().FullName} is not supported.", "scheduleOptions");
        }

        bool IScheduleAttemptCalculator<ScheduleOptions>.CalculateAttemptResurrectionInterval(ScheduleAttempt attempt, ScheduleOptions scheduleOptions, out DateTime nextExpectedStart, out int intervalInMs)
        {
            // Same dispatch again; the daily and periodic calculators read attempt directly on
            // this path, so a null attempt is not accepted here.
            var noSchedulesOptions = scheduleOptions as NoScheduleOptions;
            if (noSchedulesOptions != null)
                return this.noSchedulesAttemptCalculator.CalculateAttemptResurrectionInterval(attempt, noSchedulesOptions, out nextExpectedStart, out intervalInMs);

            var dailyScheduleOptions = scheduleOptions as DailyScheduleOptions;
            if (dailyScheduleOptions != null)
                return this.dailyScheduleAttemptCalculator.CalculateAttemptResurrectionInterval(attempt, dailyScheduleOptions, out nextExpectedStart, out intervalInMs);

            var periodicScheduleOptions = scheduleOptions as PereodicScheduleOptions;
            if (periodicScheduleOptions != null)
                return this.periodicScheduleAttemptCalculator.CalculateAttemptResurrectionInterval(attempt, periodicScheduleOptions, out nextExpectedStart, out intervalInMs);

            if (scheduleOptions == null)
                throw new ArgumentNullException("scheduleOptions");

            throw new ArgumentException($"Schedule options type {scheduleOptions.GetType().FullName} is not supported.", "scheduleOptions");
        }
    }
}
