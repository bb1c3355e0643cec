/*
 * Runs the default data collection task on demand and reports its outcome as a CollectorStatus
 * stamped with the current UTC time. GetStatus schedules the task and blocks until it finishes,
 * the service-wide token fires or the stop handle signals; either termination case cancels the run
 * and throws OperationCanceledException instead of returning. The stop handle must be set through
 * SetStopWaitHandle before GetStatus for a stop signal to be noticed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Common.Logging;

using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
using CancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;

internal sealed class DataCollectionService
	: ICollectorStatusProvider
{
	private WaitHandle stopWaitHandle;
	private readonly IHostBackgroundTaskManager<RunRecord, LogLevelFilterResult> taskManager;
	private readonly CancellationToken cancellationToken;

	public DataCollectionService(IHostBackgroundTaskManager<RunRecord, LogLevelFilterResult> taskManager, CancellationToken cancellationToken)
	{
		this.taskManager = taskManager;
		this.cancellationToken = cancellationToken;
	}

	private static readonly ILog logger = LogManager.GetCurrentClassLogger();

	public WaitHandle GetStopWaitHandle()
	{
		return this.stopWaitHandle;
	}
	public void SetStopWaitHandle(WaitHandle stopWaitHandle)
	{
		this.stopWaitHandle = stopWaitHandle;
	}

	public CollectorStatus GetStatus(bool ignoreErrors)
	{
		var waitHandles = new List<WaitHandle>()
						  {
							  this.cancellationToken.WaitHandle
						  };

		ReferenceCountWrapper<Task> backgroundTask = null;
		// These indexes assume the task is position 0 of the wait, then the cancellation handle,
		// then the stop handle appended below; with no stop handle, index 2 cannot occur.
		const uint HANDLE_IDX_CANCELLATION = 1;
		const uint HANDLE_IDX_STOP = 2;
		try
		{
			if (GetStopWaitHandle() != null)
			{
				waitHandles.Add(GetStopWaitHandle());
			}
			else
			{
				logger.Warn("No stop wait handle has been set, Spa runtime node don't have channel to communicate with Spa host process.");
			}

			// Local to this run, so cancelling it stops only the task scheduled here and leaves
			// the service-wide token untouched.
			var cancellationTokenSource = new CancellationTokenSource();
			var taskParameters = new RunRecord(ignoreErrors, DateTime.UtcNow);
			backgroundTask = this.taskManager.ScheduleDefaultDataCollectionTask(
				TimeSpan.Zero,
				taskParameters,
				cancellationTokenSource.Token);

			var waitResult = Task.WaitAny(backgroundTask.Get(), waitHandles.ToArray());
			if (waitResult == HANDLE_IDX_STOP || waitResult == HANDLE_IDX_CANCELLATION)
			{
				logger.Info("The Spa runtime node termination is requested, stopping the Spa runtime node");
				cancellationTokenSource.Cancel();
				if (waitResult == HANDLE_IDX_STOP)
				{
					// After a stop signal only, waits for the task to react to its cancelled
					// token, or for the service-wide token, before throwing.
					Task.WaitAny(backgroundTask.Get(), new[] { this.cancellationToken.WaitHandle });
				}
				throw new OperationCanceledException();
			}
		}
		finally
		{
			// Null only if scheduling threw; otherwise the reference is released on both the
			// return path and the throw path.
			backgroundTask?.Release();
		}

		CollectorStatus status = CollectorStatusBuilder.BuildCollectorStatus(this.taskManager.GetDefaultDataCollectionTaskStatus(), this.taskManager.LastDefaultDataCollectionResult);
		status.Time = DateTime.UtcNow;
		return status;
	}

	// The daily monitor names the current status so (as CollectorStatusWaiter does the reverse).
	public CollectorStatus CalculateStatus() => GetCurrentStatus();

	/// <summary>
	/// Schedules and waits for nothing, unlike GetStatus, and pairs the task status with the task
	/// manager's current status rather than the last run's result.
	/// </summary>
	public CollectorStatus GetCurrentStatus()
	{
		CollectorStatus status = CollectorStatusBuilder.BuildCollectorStatus(this.taskManager.GetDefaultDataCollectionTaskStatus(), this.taskManager.GetCurrentStatus());
		status.Time = DateTime.UtcNow;
		return status;
	}
}
