/*
 * Declares schedule-time calculation for one ScheduleOptions subtype. It covers the first attempt,
 * the attempt that follows a previous one, and resuming an existing scheduled attempt. Each
 * returns a success flag and sets a time and an interval.
 */
using System;

using Ellavan.Common.Sit.OperationService.Configuration.Schedule;

namespace Ellavan.Common.Sit.OperationService.Attempts.ScheduleCalculator
{
	internal interface IScheduleAttemptCalculator<T>
		where T : ScheduleOptions
	{
		bool CalculateFirstAttemptInterval(T options, out DateTime executionTime, out int interval);

		bool CalculateNextAttemptInterval(
			Attempt lastAttempt,
			T options,
			out DateTime nextExecutionTime,
			out int nextRunInterval
		);

		bool CalculateAttemptResurrectionInterval(
			ScheduleAttempt attempt,
			T options,
			out DateTime nextExecutionTime,
			out int nextRunInterval
		);
	}
}
