/*
 * Retry calculator for NoRetryOptions that never allows a retry: both methods return false with a
 * default expected start and a zero interval. Instance offers one shared object because the
 * calculator keeps no state.
 */
namespace Ellavan.Common.Sit.OperationService.Attempts.RetryCalculator
{
    using System;

    using Ellavan.Common.Sit.OperationService.Configuration.Retry;

    class NoRetryCalculator : IRetryAttemptCalculator<NoRetryOptions>
    {
        private static readonly NoRetryCalculator instance = new NoRetryCalculator();

        public bool CalculateNextAttemptInterval(Attempt attempt, NoRetryOptions options, out DateTime expectedStart, out int nextAttemptInterval)
        {
            // Out parameters must be assigned even when the answer is no, so default values are
            // used.
            expectedStart = default(DateTime);
            nextAttemptInterval = 0;
            return false;
        }

        public bool CalculateAttemptResurrectionInterval(RetryAttempt attempt, NoRetryOptions options, out DateTime expectedStart, out int attemptInterval)
        {
            expectedStart = default(DateTime);
            attemptInterval = 0;
            return false;
        }

        public static NoRetryCalculator Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
