/*
 * Declares the recorder of attempts. Reset and the three Set methods prepare a scheduled, retry or
 * forced attempt, and Start and the outcome methods record what happened to it. GetLastAttempt
 * returns the latest record.
 */
using System;

using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;

namespace Ellavan.Common.Sit.OperationService.Attempts.Registrator
{
	internal interface IAttemptRegistrator
	{
		void Reset();
		void SetScheduled(DateTime executionTime, ScheduleOptions options);
		void SetRetry(DateTime lastExecutionTime, RetryOptions options);
		void SetForced(DateTime lastExecutionTime);

		void Start();
		void FinishSuccessfully();
		void Cancel();
		void Abort();
		void Reschedule();
		void Fail();
		void DropAsUnknown();

		Attempt GetLastAttempt();
	}
}
