/*
 * Uses the injected clock and DateTimeHelper.GetNextInterval to decide whether an attempt's
 * execution interval needs correcting.
 */
#pragma warning disable 1591
using System;
using Ellavan.Common.Sit.OperationService.Helper;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.OperationService.Attempts.Corrector
{
	internal class AttemptCorrector : IAttemptCorrector
	{
		private readonly IDateTime m_dateTime;

		public AttemptCorrector(
			IDateTime dateTime
		)
		{
			m_dateTime = dateTime ?? throw new ArgumentNullException( "dateTime" );
		}

		public bool CorrectExecutionInterval( DateTime expectedStart, out int interval )
		{
			var newInterval = DateTimeHelper.GetNextInterval( m_dateTime.UtcNow, expectedStart );

			interval = newInterval;

			// The out interval is always set, but true is returned only when it is greater than 1.
			return newInterval > 1;
		}
	}
}
