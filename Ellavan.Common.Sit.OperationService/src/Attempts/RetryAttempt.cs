/*
 * Represents one retry of an operation. Schedule builds a Scheduled retry from the previous
 * attempt, Start copies it into InProgress with a start time, and Finish copies it into Finished
 * with a result and finish time. Each step creates a new instance and carries the retry count,
 * retry options and previous schedule attempt over unchanged, so a chain of retries keeps pointing
 * at the same schedule attempt. Besides the base members, the data contract stores the count, the
 * options and the previous schedule attempt.
 */
namespace Ellavan.Common.Sit.OperationService.Attempts
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;
    using Ellavan.Common.Sit.OperationService.Configuration.Retry;

    /// <summary>
    /// Represents operation attempt scheduled to execute using retry schedule.
    /// </summary>
    [DataContract(Name = "RetryAttempt", Namespace = "sqla")]
    public sealed class RetryAttempt : Attempt
    {
        /// <summary>
        /// Only this field is serialized, so PreviousScheduleAttempt reads it rather than the readonly
        /// copy set in the constructor; both start with the same value.
        /// </summary>
        [DataMember(Name = "previousScheduleAttempt")]
        private ScheduleAttempt previousScheduleAttempt;
        private readonly ScheduleAttempt scheduleAttempt;
        private int retryCount;
        private RetryOptions retryOptions;

        /// <summary>
        /// Private so that instances are created only by the factory methods; the base receives the
        /// common timing, state and result values.
        /// </summary>
        private RetryAttempt(DateTime expectedStart, DateTime started, AttemptState state, OperationResult result, DateTime finished, int retryCount, RetryOptions retryOptions, ScheduleAttempt previousScheduleAttempt)
            : base(expectedStart, started, state, result, finished)
        {
            this.scheduleAttempt = previousScheduleAttempt;
            this.previousScheduleAttempt = previousScheduleAttempt;
            // The private setters let the data contract restore these values on deserialization
            // while other code can only read them.
            this.RetryCount = retryCount;
            this.RetryOptions = retryOptions;
        }

        [DataMember(Name = "RetryCount")]
        public int RetryCount
        {
            get
            {
                return this.retryCount;
            }
            private set
            {
                this.retryCount = value;
            }
        }

        [DataMember(Name = "RetryOptions")]
        public RetryOptions RetryOptions
        {
            get
            {
                return this.retryOptions;
            }
            private set
            {
                this.retryOptions = value;
            }
        }

        /// <summary>
        /// Copied forward by every factory method, so Schedule can take it from any previous
        /// attempt, whatever its type.
        /// </summary>
        public override ScheduleAttempt PreviousScheduleAttempt
        {
            get
            {
                return this.previousScheduleAttempt;
            }
        }

        #region Factory methods
        /// <summary>
        /// Creates retry attempt scheduled to run at specified time.
        /// </summary>
        /// <param name="expectedStart">Expected execution time.</param>
        /// <param name="previousAttempt">Previous attempt.</param>
        /// <param name="retryOptions">Specifies retry policy.</param>
        /// <returns>Retry attempt</returns>
        public static RetryAttempt Schedule(DateTime expectedStart, Attempt previousAttempt, RetryOptions retryOptions)
        {
            RetryAttempt retryAttempt;
            ScheduleAttempt previousScheduleAttempt;

            // A retry needs an attempt to follow; the ArgumentNullException is wrapped as the
            // inner exception of an InvalidOperationException.
            if (previousAttempt == null)
                throw new InvalidOperationException("Previous schedule is not found", new ArgumentNullException("previousAttempt"));
            if (retryOptions == null)
                throw new ArgumentNullException("retryOptions");

            // The cast shows whether the previous attempt is already a retry; for any other
            // attempt type it gives null.
            retryAttempt = previousAttempt as RetryAttempt;

            // The first retry after a non-retry attempt gets count 1, and after a retry the count
            // grows by one unless that retry ended Unknown. Example: a retry with count 2 that
            // Failed gives 3, while one dropped as Unknown gives 2 again, so an unknown run does
            // not use up a retry.
            int retryCount = retryAttempt == null ? 1 : retryAttempt.RetryCount + (retryAttempt.Result.IsUnknown() ? 0 : 1);
            DateTime expStart = expectedStart;
            DateTime started = default(DateTime);
            AttemptState state = AttemptState.Scheduled;
            OperationResult result = default(OperationResult);
            DateTime finished = default(DateTime);
            // Taken from the previous attempt, whatever its type, so the link to the schedule
            // attempt survives across retries.
            previousScheduleAttempt = previousAttempt.PreviousScheduleAttempt;
            return new RetryAttempt(expStart, started, state, result, finished, retryCount, retryOptions, previousScheduleAttempt);
        }

        /// <summary>
        /// Changes attempt state to <see cref="AttemptState.InProgress"/>.
        /// </summary>
        /// <param name="origin">Original attempt.</param>
        /// <param name="started">Scheduled task service time.</param>
        /// <returns>Started attempt.</returns>
        public static RetryAttempt Start(RetryAttempt origin, DateTime started)
        {
            DateTime expectedStart = origin.ExpectedStart;
            DateTime date = started;
            AttemptState state = AttemptState.InProgress;
            // The result and finish time are reset to defaults; the expected start, count and
            // options are copied from origin.
            OperationResult result = default(OperationResult);
            DateTime finished = default(DateTime);
            ScheduleAttempt previousScheduleAttempt;
            previousScheduleAttempt = origin.PreviousScheduleAttempt;
            return new RetryAttempt(expectedStart, date, state, result, finished, origin.RetryCount, origin.RetryOptions, previousScheduleAttempt);
        }

        /// <summary>
        /// Changes attempt state to <see cref="AttemptState.Finished"/>.
        /// </summary>
        /// <param name="origin">Original attempt.</param>
        /// <param name="result">Operation run result.</param>
        /// <param name="finished">Scheduled task service time.</param>
        /// <returns>Finished attempt.</returns>
        public static RetryAttempt Finish(RetryAttempt origin, OperationResult result, DateTime finished)
        {
            DateTime expectedStart = origin.ExpectedStart;
            // The start time comes from origin, so finishing an attempt that was never started
            // leaves Started at its default value.
            DateTime started = origin.Started;
            AttemptState state = AttemptState.Finished;
            OperationResult result2 = result;
            DateTime finished2 = finished;
            ScheduleAttempt previousScheduleAttempt;
            previousScheduleAttempt = origin.PreviousScheduleAttempt;
            return new RetryAttempt(expectedStart, started, state, result2, finished2, origin.RetryCount, origin.RetryOptions, previousScheduleAttempt);
        }
        #endregion Factory methods

        public override string ClassName
        {
            get
            {
                return "RetryAttempt";
            }
        }
        public override void FillAdditionalProperties(StringBuilder builder)
        {
            builder.Append("previousScheduleAttempt").Append(": ");
            // Each entry ends with ", ", the last one included, so the text produced here always
            // ends with a separator.
            builder.Append(this.PreviousScheduleAttempt).Append(", ");
            builder.Append("retryCount: ").Append(this.RetryCount).Append(", ");
            builder.Append("retryOptions: ").Append(this.RetryOptions).Append(", ");
        }
    }
}
