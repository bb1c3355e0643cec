// Written from its caller (CollectorStatusWaiter.MonitorServicesStatus: Start, then wait on the
// operation's completed event or stop it, then read its result); missing from the tree. The job
// is the requester the instance's DailyTaskMonitor answers: it writes the request to the
// instance's daily-task node (DailyTaskConfig.SaveDailyTaskScheduler: a collection, or a status
// calculation), then waits for the status the collector stores there
// (DailyTaskMonitor.WriteDailyTaskStatusData, built from its levels and task state); having read it,
// it clears the status-calculation flag, so the request stands finished.
using System;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

internal sealed class CollectorStatusJob : IDisposable
{
	// The state DailyTaskConfig.IsCollectorNodeName names: a request not yet answered.
	private static readonly string Requested = DailyTaskConfig.SharePointOnlineCollectorDailyName;

	private readonly IConfigServer _configServer;
	private readonly IConfigSubscriptionsMgr _subscriptionsMgr;
	private readonly string _instanceId;
	private readonly DefaultDataCollectionTaskSchedulerData _request;
	private Operation _operation;

	public CollectorStatusJob(IConfigServer configServer, IConfigSubscriptionsMgr subscriptionsMgr, string instanceId,
		bool isForceMonitorServicesStatus, bool isCalculateStatusTask, bool isDailyTask)
	{
		_configServer = configServer;
		_subscriptionsMgr = subscriptionsMgr;
		_instanceId = instanceId;
		// No stop event is named: the collection runs without an external stop handle.
		_request = new DefaultDataCollectionTaskSchedulerData
		{
			StopEventName = string.Empty,
			IsRemoteDailyTask = isForceMonitorServicesStatus,
			IsCalculateStatusTask = isCalculateStatusTask,
			IsForced = isDailyTask
		};
	}

	public Operation Start()
	{
		_operation = new Operation(this);
		ThreadPool.QueueUserWorkItem(_ => _operation.Run());
		return _operation;
	}

	public void Dispose()
	{
		if (_operation != null)
			_operation.GetAsyncResult().CompletedEvent.Close();
	}

	internal sealed class Operation
	{
		private readonly AsyncResult _asyncResult = new AsyncResult();
		private readonly AutoResetEvent _changed = new AutoResetEvent(false);
		private readonly CollectorStatusJob _job;
		private volatile bool _stopped;

		internal Operation(CollectorStatusJob job)
		{
			_job = job;
		}

		public AsyncResult GetAsyncResult() => _asyncResult;

		public void Stop()
		{
			_stopped = true;
			_changed.Set();
		}

		internal void Run()
		{
			IConfigServerSubscription subscription = null;
			try
			{
				subscription = DailyTaskConfig.CreateConfigSubscription(_job._subscriptionsMgr, _job._instanceId, (s, i, m) => _changed.Set(), EnumNodeModifyContent.All);
				subscription.Start();
				_job._request.Status = new CollectorStatus { State = Requested, Time = DateTime.UtcNow };
				DailyTaskConfig.SaveDailyTaskScheduler(_job._request, _job._instanceId, _job._configServer, true);
				CollectorStatus reported;
				while (IsRequested(reported = DailyTaskConfig.LoadDailyTaskScheduler(_job._instanceId, _job._configServer, false)?.Status) && !_stopped)
					_changed.WaitOne();
				// None reported (the node is gone): the builder's "no status" (OperationCanceledException).
				if (!IsRequested(reported))
				{
					_asyncResult.Result = reported ?? CollectorStatusBuilder.BuildCollectorStatus(null, null);
					// Answered: the node is left a finished request (its status stays), as the monitor answers a
					// status calculation whenever its flag is set.
					_job._request.Status = null;
					_job._request.IsCalculateStatusTask = false;
					DailyTaskConfig.SaveDailyTaskScheduler(_job._request, _job._instanceId, _job._configServer, false);
				}
			}
			catch (Exception ex)
			{
				_asyncResult.Error = ex;
			}
			finally
			{
				if (subscription != null)
					_job._subscriptionsMgr.RemoveSubscription(subscription);
				_asyncResult.CompletedEvent.Set();
			}
		}

		private static bool IsRequested(CollectorStatus status) => status != null && DailyTaskConfig.IsCollectorNodeName(status.State);
	}

	internal sealed class AsyncResult
	{
		private CollectorStatus _result;

		public ManualResetEvent CompletedEvent { get; } = new ManualResetEvent(false);

		internal Exception Error { get; set; }

		// A job that failed hands its error to the reader (OperationCanceledException: no status).
		public CollectorStatus Result
		{
			get => Error == null ? _result : throw Error;
			internal set => _result = value;
		}
	}
}
