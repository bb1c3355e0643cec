/*
 * Declares two calculations of the next forced-attempt time and its run interval. One works from
 * scratch and the other from an existing forced attempt, and each returns a success flag.
 */
using System;

namespace Ellavan.Common.Sit.OperationService.Attempts.ForceCalculator
{
	internal interface IForceAttemptCalculator
	{
		bool CalculateForceAttemptInterval(out DateTime nextForceAttemptTime, out int nextRunInterval);

		bool CalculateAttemptResurrectionInterval(
			ForcedAttempt resurrectingAttempt,
			out DateTime nextForceAttemptTime,
			out int nextRunInterval
		);
	}
}
