/*
 * Wraps another IForceAttemptCalculator, passes each call through unchanged and then logs the
 * returned flag together with the out values. Both the inner calculator and the log are required,
 * and the constructor rejects null for either.
 */
#pragma warning disable 1591
using System;

namespace Ellavan.Common.Sit.OperationService.Attempts.ForceCalculator.Decorator
{
	internal class ForceAttemptCalculatorLogDecorator : IForceAttemptCalculator
	{
		private readonly IForceAttemptCalculator m_forceAttemptCalculator;
		private readonly OperationServiceCore.ILog m_log;

		public ForceAttemptCalculatorLogDecorator(
			IForceAttemptCalculator forceAttemptCalculator,
			OperationServiceCore.ILog log
		)
		{
			if ( forceAttemptCalculator == null )
				throw new ArgumentNullException( "forceAttemptCalculator" );

			if ( log == null )
				throw new ArgumentNullException( "log" );

			m_forceAttemptCalculator = forceAttemptCalculator;
			m_log = log;
		}

		public bool CalculateForceAttemptInterval( out DateTime start, out int interval )
		{
			var result = m_forceAttemptCalculator.CalculateForceAttemptInterval
			(
				out start,
				out interval
			);

			// Logged after the inner call returns, so start and interval already hold the inner
			// calculator's values. If the inner call throws, nothing is logged.
			m_log.ForceCalculateAttemptIntervalResult( result, start, interval );

			return result;
		}

		public bool CalculateAttemptResurrectionInterval( ForcedAttempt origin, out DateTime start, out int interval )
		{
			var result = m_forceAttemptCalculator.CalculateAttemptResurrectionInterval
			(
				origin,
				out start,
				out interval
			);

			// The same logging pattern as above, using the resurrection-specific log entry.
			m_log.ForceCalculateAttemptResurrectionIntervalResult( result, start, interval );

			return result;
		}
	}
}
