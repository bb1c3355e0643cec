/*
 * Records one scheduled run of an operation as a serializable attempt that also keeps the schedule
 * options and the local UTC offset in force when it was scheduled. Callers move it through
 * Schedule, then Start, then Finish. Each of these factories builds a new instance that copies the
 * expected start, options and offset from the previous one and sets only the new state, result and
 * times. The schedule calculators later compare the stored options and offset with the current
 * ones to decide whether a saved schedule still applies.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.OperationService.Attempts
{
    [DataContract(Name = "ScheduleAttempt", Namespace = "sqla")]
    public sealed class ScheduleAttempt : Attempt
    {
        private ScheduleOptions scheduleOptions;
        private TimeSpan timeZoneUtcOffset;

        /// <summary>
        /// Private so that instances come only from the three factories, which fix the state and
        /// result for each step.
        /// </summary>
        private ScheduleAttempt(
            DateTime expectedStart, 
            DateTime started, 
            AttemptState attemptState, 
            OperationResult result, 
            DateTime finished,
            ScheduleOptions scheduleOptions,
            TimeSpan timeZoneUtcOffset) 
            : base(expectedStart, started, attemptState, result, finished)
        {
            this.ScheduleOptions = scheduleOptions;
            this.TimeZoneUtcOffset = timeZoneUtcOffset;
        }

        public override string ClassName { get { return "ScheduleAttempt"; } }

        /// <summary>
        /// Returns itself, so a calculator reading attempt.PreviousScheduleAttempt on a
        /// ScheduleAttempt compares against this attempt's own options and offset.
        /// </summary>
        public override ScheduleAttempt PreviousScheduleAttempt { get { return this; } }

        public override void FillAdditionalProperties(StringBuilder builder)
        {
            // The options go through StringBuilder.Append(object), so their ToString decides the
            // logged text.
            builder
                .Append("Options: ")
                .Append(" CalculateOptions ")
                .Append(this.ScheduleOptions)
                .Append(" ")
                ;
        }

        [DataMember(Name = "ScheduleOptions")]
        public ScheduleOptions ScheduleOptions { get => this.scheduleOptions; private set => this.scheduleOptions = value; }

        /// <summary>
        /// The contract name differs from the property name; stored data uses "TimeZoneInfo", so
        /// renaming it would break reading saved attempts.
        /// </summary>
        [DataMember(Name = "TimeZoneInfo")]
        public TimeSpan TimeZoneUtcOffset { get => this.timeZoneUtcOffset; private set => this.timeZoneUtcOffset = value; }

        public static ScheduleAttempt Schedule(DateTime expectedStart, ScheduleOptions scheduleOptions, ITimeZoneInfo timeZoneInfo = null)
        {
            if (scheduleOptions == null)
                throw new ArgumentNullException("scheduleOptions");

            return new ScheduleAttempt(
                expectedStart,
                default(DateTime),
                AttemptState.Scheduled,
                OperationResult.Undefined,
                default(DateTime),
                scheduleOptions,
                (timeZoneInfo ?? SystemTimeZoneInfo.Instance).Local.BaseUtcOffset
            );
        }

        /// <summary>
        /// origin is not null-checked, so a null one throws NullReferenceException on the first
        /// property read; Finished is reset to default until Finish sets it.
        /// </summary>
        public static ScheduleAttempt Start(ScheduleAttempt origin, DateTime started)
        {
            return new ScheduleAttempt(
                origin.ExpectedStart,
                started,
                AttemptState.Started,
                OperationResult.Undefined,
                default(DateTime),
                origin.ScheduleOptions,
                origin.TimeZoneUtcOffset
            );
        }

        public static ScheduleAttempt Finish(ScheduleAttempt origin, OperationResult result, DateTime finished)
        {
            return new ScheduleAttempt(
                origin.ExpectedStart,
                origin.Started,
                AttemptState.Finished,
                result,
                finished,
                origin.ScheduleOptions,
                origin.TimeZoneUtcOffset
            );
        }
    }
}
