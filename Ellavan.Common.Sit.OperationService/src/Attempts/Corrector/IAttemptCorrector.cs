/*
 * Declares a correction check that takes a time and yields a flag plus an interval.
 */
using System;

namespace Ellavan.Common.Sit.OperationService.Attempts.Corrector
{
	internal interface IAttemptCorrector
	{
		bool CorrectExecutionInterval(DateTime time, out int interval);
	}
}
