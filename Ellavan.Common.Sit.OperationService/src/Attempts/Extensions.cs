/*
 * Gives each attempt type fluent Start and Finish calls by forwarding to that type's static
 * factory of the same name and returning its result. For ForcedAttempt the factory builds a new
 * object, so callers must keep the returned value because origin is left unchanged.
 */
#pragma warning disable 1591
using System;

namespace Ellavan.Common.Sit.OperationService.Attempts
{
	internal static class Extensions
	{
		public static ForcedAttempt Start( this ForcedAttempt origin, DateTime started )
		{
			var finished = ForcedAttempt.Start
			(
				origin,
				started
			);

			return finished;
		}

		public static ForcedAttempt Finish( this ForcedAttempt origin, OperationResult result, DateTime finished )
		{
			var newEntry = ForcedAttempt.Finish
			(
				origin,
				result,
				finished
			);

			return newEntry;
		}

		/// <summary>
		/// Same forwarding for RetryAttempt; the outcome depends entirely on RetryAttempt.Start.
		/// </summary>
		public static RetryAttempt Start( this RetryAttempt origin, DateTime started )
		{
			var finished = RetryAttempt.Start
			(
				origin,
				started
			);

			return finished;
		}

		public static RetryAttempt Finish( this RetryAttempt origin, OperationResult result, DateTime finished )
		{
			var newEntry = RetryAttempt.Finish
			(
				origin,
				result,
				finished
			);

			return newEntry;
		}

		/// <summary>
		/// Same forwarding for ScheduleAttempt; the outcome depends entirely on
		/// ScheduleAttempt.Start.
		/// </summary>
		public static ScheduleAttempt Start( this ScheduleAttempt origin, DateTime started )
		{
			var finished = ScheduleAttempt.Start
			(
				origin,
				started
			);

			return finished;
		}

		public static ScheduleAttempt Finish( this ScheduleAttempt origin, OperationResult result, DateTime finished )
		{
			var newEntry = ScheduleAttempt.Finish
			(
				origin,
				result,
				finished
			);

			return newEntry;
		}
	}
}
