/*
 * Computes retry timing for ScalableRetryOptions. The first retry after a non-retry attempt waits
 * InitialPeriod. Later retries wait the value DateTimeHelper.Scale gives for InitialPeriod,
 * Numerator and Denominator at the current RetryCount, and retrying stops once that value exceeds
 * MaxPeriod.
 */
namespace Ellavan.Common.Sit.OperationService.Attempts.RetryCalculator
{
    using System;

    using Ellavan.Common.Sit.OperationService.Configuration.Retry;
    using Ellavan.Common.Sit.OperationService.Helper;
    using Ellavan.Common.Sit.Time;

    class ScalableRetryCalculator : IRetryAttemptCalculator<ScalableRetryOptions>
    {
        private readonly IDateTime dateTime;

        public ScalableRetryCalculator(IDateTime dateTime)
        {
            this.dateTime = dateTime ?? throw new ArgumentNullException("dateTime");
        }

        public bool CalculateNextAttemptInterval(Attempt attempt, ScalableRetryOptions retryOptions, out DateTime expectedStart, out int nextAttemptInterval)
        {
            var retryAttempt = attempt as RetryAttempt;
            if (retryAttempt == null && attempt == null)
                throw new ArgumentNullException("attempt");
            else if (retryAttempt != null)
            {
                // The scaled period depends on RetryCount, so each retry in a chain gets its own
                // period; a period equal to MaxPeriod is still allowed.
                var nextRetryInterval = DateTimeHelper.Scale(retryOptions.InitialPeriod, retryOptions.Numerator, retryOptions.Denominator, retryAttempt.RetryCount);
                if (nextRetryInterval > retryOptions.MaxPeriod)
                {
                    expectedStart = default(DateTime);
                    nextAttemptInterval = 0;
                    return false;
                }
                nextAttemptInterval = DateTimeHelper.GetNextRetryInterval(this.dateTime.UtcNow, retryAttempt.Started, nextRetryInterval, out expectedStart);
            }
            else
            {
                var inheritedAttempt = attempt;
                // The first retry is not checked against MaxPeriod, so it is scheduled even when
                // InitialPeriod exceeds MaxPeriod.
                nextAttemptInterval = DateTimeHelper.GetNextRetryInterval(this.dateTime.UtcNow, inheritedAttempt.Started, retryOptions.InitialPeriod, out expectedStart);
            }
            return true;
        }

        public bool CalculateAttemptResurrectionInterval(RetryAttempt attempt, ScalableRetryOptions retryOptions, out DateTime expectedStart, out int nextAttemptInterval)
        {
            // As in the periodic calculator, resurrection keeps the stored expected start and
            // always returns true.
            expectedStart = attempt.ExpectedStart;
            nextAttemptInterval = DateTimeHelper.GetNextInterval(this.dateTime.UtcNow, expectedStart);
            return true;
        }
    }
}
