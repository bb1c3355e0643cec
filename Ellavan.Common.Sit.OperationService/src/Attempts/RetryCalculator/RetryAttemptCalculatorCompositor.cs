/*
 * Sends each retry calculation to the calculator that matches the runtime type of the retry
 * options: NoRetryOptions, PereodicRetryOptions or ScalableRetryOptions. Both methods test the
 * types in that order with as-casts and return the chosen calculator's answer and out values
 * directly. A null options value fails every cast and ends in ArgumentNullException. Any other
 * type ends in ArgumentException naming that type, so a new options type needs a new branch in
 * both methods.
 */
namespace Ellavan.Common.Sit.OperationService.Attempts.RetryCalculator
{
    using System;

    using Ellavan.Common.Sit.OperationService.Configuration.Retry;

    class RetryAttemptCalculatorCompositor : IRetryAttemptCalculator<RetryOptions>
    {
        private readonly IRetryAttemptCalculator<NoRetryOptions> noRetryCalculator;
        private readonly IRetryAttemptCalculator<PereodicRetryOptions> pereodicRetryCalculator;
        private readonly IRetryAttemptCalculator<ScalableRetryOptions> scalableRetryAttemptCalculator;

        /// <summary>
        /// The three calculators are stored as given, and each is used only for its own options
        /// type.
        /// </summary>
        public RetryAttemptCalculatorCompositor(
            IRetryAttemptCalculator<NoRetryOptions> noRetryCalculator,
            IRetryAttemptCalculator<PereodicRetryOptions> pereodicRetryCalculator,
            IRetryAttemptCalculator<ScalableRetryOptions> scalableRetryAttemptCalculator)
        {
            this.noRetryCalculator = noRetryCalculator;
            this.pereodicRetryCalculator = pereodicRetryCalculator;
            this.scalableRetryAttemptCalculator = scalableRetryAttemptCalculator;
        }

        public bool CalculateNextAttemptInterval(Attempt attempt, RetryOptions retryOptions, out DateTime expectedStart, out int nextAttemptInterval)
        {
            // The first cast that succeeds wins, so an options object matching more than one of
            // these types goes to the earliest branch.
            var noRetryOptions = retryOptions as NoRetryOptions;
            if (noRetryOptions != null)
                return this.noRetryCalculator.CalculateNextAttemptInterval(attempt, noRetryOptions, out expectedStart, out nextAttemptInterval);
            var pereodicRetryOptions = retryOptions as PereodicRetryOptions;
            if (pereodicRetryOptions != null)
                return this.pereodicRetryCalculator.CalculateNextAttemptInterval(attempt, pereodicRetryOptions, out expectedStart, out nextAttemptInterval);
            var scalableRetryOptions = retryOptions as ScalableRetryOptions;
            if (scalableRetryOptions != null)
                return this.scalableRetryAttemptCalculator.CalculateNextAttemptInterval(attempt, scalableRetryOptions, out expectedStart, out nextAttemptInterval);

            // The null check comes after the casts because a null value simply fails each of them;
            // it only decides which exception is thrown.
            if (retryOptions == null)
                throw new ArgumentNullException("retryOptions");
            throw new ArgumentException("Unsupported retryOptions type: " + retryOptions.GetType().FullName, "retryOptions");
        }

        public bool CalculateAttemptResurrectionInterval(RetryAttempt attempt, RetryOptions retryOptions, out DateTime expectedStart, out int nextAttemptInterval)
        {
            // Same order and error handling as CalculateNextAttemptInterval, but it forwards the
            // RetryAttempt to each calculator's CalculateAttemptResurrectionInterval.
            var noRetryOptions = retryOptions as NoRetryOptions;
            if (noRetryOptions != null)
                return this.noRetryCalculator.CalculateAttemptResurrectionInterval(attempt, noRetryOptions, out expectedStart, out nextAttemptInterval);
            var pereodicRetryOptions = retryOptions as PereodicRetryOptions;
            if (pereodicRetryOptions != null)
                return this.pereodicRetryCalculator.CalculateAttemptResurrectionInterval(attempt, pereodicRetryOptions, out expectedStart, out nextAttemptInterval);
            var scalableRetryOptions = retryOptions as ScalableRetryOptions;
            if (scalableRetryOptions != null)
                return this.scalableRetryAttemptCalculator.CalculateAttemptResurrectionInterval(attempt, scalableRetryOptions, out expectedStart, out nextAttemptInterval);

            if (retryOptions == null)
                throw new ArgumentNullException("retryOptions");
            throw new ArgumentException("Unsupported retryOptions type: " + retryOptions.GetType().FullName, "retryOptions");
        }
    }
}
