/*
 * Declares retry-time calculation for one RetryOptions subtype. It works out the attempt that
 * follows a previous one, or a resumed time for an existing retry attempt. Each returns a success
 * flag with a time and an interval.
 */
using System;

using Ellavan.Common.Sit.OperationService.Configuration.Retry;

namespace Ellavan.Common.Sit.OperationService.Attempts.RetryCalculator
{
	internal interface IRetryAttemptCalculator<T>
		where T : RetryOptions
	{
		bool CalculateNextAttemptInterval(
			Attempt lastAttempt,
			T options,
			out DateTime nextExecutionTime,
			out int nextRunInterval
		);

		bool CalculateAttemptResurrectionInterval(
			RetryAttempt attempt,
			T options,
			out DateTime nextExecutionTime,
			out int nextRunInterval
		);
	}
}
