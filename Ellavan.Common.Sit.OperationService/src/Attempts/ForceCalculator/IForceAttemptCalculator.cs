/*
 * Reports the start time and interval for a new forced attempt, or for one revived from an
 * existing attempt.
 */
#pragma warning disable 1591
using System;

namespace Ellavan.Common.Sit.OperationService.Attempts.ForceCalculator
{
	internal interface IForceAttemptCalculator
	{
		bool CalculateForceAttemptInterval( out DateTime start, out int interval );
		bool CalculateAttemptResurrectionInterval( ForcedAttempt origin, out DateTime start, out int interval );
	}
}
