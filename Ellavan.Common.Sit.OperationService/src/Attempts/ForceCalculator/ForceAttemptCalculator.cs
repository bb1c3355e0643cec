/*
 * A new forced attempt starts at the clock's current UTC time with interval 1. A resurrected
 * attempt reuses the original attempt's expected start. Both methods always return true.
 */
#pragma warning disable 1591
using System;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.OperationService.Attempts.ForceCalculator
{
	internal class ForceAttemptCalculator : IForceAttemptCalculator
	{
		private readonly IDateTime m_dateTime;

		public ForceAttemptCalculator(
			IDateTime dateTime
		)
		{
			m_dateTime = dateTime ?? throw new ArgumentNullException( "dateTime" );
		}

		public bool CalculateForceAttemptInterval( out DateTime start, out int interval )
		{
			start = m_dateTime.UtcNow;
			interval = 1;

			return true;
		}

		public bool CalculateAttemptResurrectionInterval( ForcedAttempt origin, out DateTime start, out int interval )
		{
			// origin is dereferenced directly, so a null origin throws.
			start = origin.ExpectedStart;
			interval = 1;

			return true;
		}
	}
}
