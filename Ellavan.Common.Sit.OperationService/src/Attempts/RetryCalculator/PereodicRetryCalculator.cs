/*
 * Computes retry timing for PereodicRetryOptions. The next start is derived by DateTimeHelper from
 * the previous attempt's Started time and the fixed Period, until RetryCount reaches MaxCount. A
 * resurrection reuses the expected start already stored in the retry.
 */
namespace Ellavan.Common.Sit.OperationService.Attempts.RetryCalculator
{
    using System;

    using Ellavan.Common.Sit.OperationService.Configuration.Retry;
    using Ellavan.Common.Sit.OperationService.Helper;
    using Ellavan.Common.Sit.Time;

    class PereodicRetryCalculator : IRetryAttemptCalculator<PereodicRetryOptions>
    {
        private readonly IDateTime dateTime;

        public PereodicRetryCalculator(IDateTime dateTime)
        {
            this.dateTime = dateTime ?? throw new ArgumentNullException("dateTime");
        }

        public bool CalculateNextAttemptInterval(Attempt attempt, PereodicRetryOptions retryOptions, out DateTime expectedStart, out int nextAttemptInterval)
        {
            var retryAttempt = attempt as RetryAttempt;
            if (retryAttempt == null && attempt == null)
                throw new ArgumentNullException("attempt");

            // A negative MaxCount means no limit, and only retries are counted. With MaxCount 3, a
            // retry whose RetryCount is 3 returns false, while a non-retry attempt always gets a
            // first retry.
            if (retryAttempt != null && retryOptions.MaxCount >= 0 && retryAttempt.RetryCount >= retryOptions.MaxCount)
            {
                expectedStart = default(DateTime);
                nextAttemptInterval = 0;
                return false;
            }
            nextAttemptInterval = DateTimeHelper.GetNextRetryInterval(this.dateTime.UtcNow, attempt.Started, retryOptions.Period, out expectedStart);
            return true;
        }

        public bool CalculateAttemptResurrectionInterval(RetryAttempt attempt, PereodicRetryOptions options, out DateTime expectedStart, out int nextAttemptInterval)
        {
            expectedStart = attempt.ExpectedStart;
            // Always returns true, keeping the stored expected start and computing the interval
            // between now and that time with DateTimeHelper.GetNextInterval.
            nextAttemptInterval = DateTimeHelper.GetNextInterval(this.dateTime.UtcNow, attempt.ExpectedStart);
            return true;
        }
    }
}
