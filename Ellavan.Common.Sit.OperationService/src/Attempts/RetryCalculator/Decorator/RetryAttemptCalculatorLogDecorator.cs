/*
 * Wraps another retry calculator and logs each of its results. Both methods call the wrapped
 * calculator first, pass its return value and out values to the log, then return them unchanged.
 * If the wrapped calculator throws, nothing is logged and the exception propagates.
 */
namespace Ellavan.Common.Sit.OperationService.Attempts.RetryCalculator.Decorator
{
    using System;
    using Ellavan.Common.Sit.OperationService.Configuration.Retry;

    class RetryAttemptCalculatorLogDecorator<T> : IRetryAttemptCalculator<T>
        where T : RetryOptions
    {
        /// <summary>
        /// Typed on the RetryOptions base, so any T (which is constrained to RetryOptions) can be
        /// passed to it without conversion.
        /// </summary>
        private readonly IRetryAttemptCalculator<RetryOptions> decoratee;
        private readonly OperationServiceCore.ILog log;

        public RetryAttemptCalculatorLogDecorator(IRetryAttemptCalculator<RetryOptions> decoratee, OperationServiceCore.ILog log)
        {
            this.decoratee = decoratee ?? throw new ArgumentNullException("decoratee");
            this.log = log ?? throw new ArgumentNullException("log");
        }
        public bool CalculateNextAttemptInterval(Attempt attempt, T retryOptions, out DateTime expectedStart, out int attemptInterval)
        {
            bool result = this.decoratee.CalculateNextAttemptInterval(attempt, retryOptions, out expectedStart, out attemptInterval);
            this.log.RetryCalculateNextAttemptIntervalResult(result, attempt, retryOptions, expectedStart, attemptInterval);
            return result;
        }

        public bool CalculateAttemptResurrectionInterval(RetryAttempt attempt, T retryOptions, out DateTime expectedStart, out int attemptInterval)
        {
            bool result = this.decoratee.CalculateAttemptResurrectionInterval(attempt, retryOptions, out expectedStart, out attemptInterval);
            this.log.RetryCalculateAttemptResurrectionIntervalResult(result, attempt, retryOptions, expectedStart, attemptInterval);
            return result;
        }
    }
}
