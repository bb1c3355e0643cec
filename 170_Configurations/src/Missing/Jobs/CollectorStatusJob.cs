// Written from its caller (CollectorStatusWaiter.MonitorServicesStatus: Start, then wait on the
// operation's completed event or stop it, then read its result); missing from the tree. The job
// builds the collector's status on a worker thread from the levels known to this process; none are
// reported here, so the status is the builder's "not running" state with no items.
using System;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

internal sealed class CollectorStatusJob : IDisposable
{
	private readonly IConfigServer _configServer;
	private readonly IConfigSubscriptionsMgr _subscriptionsMgr;
	private readonly string _instanceId;
	private Operation _operation;

	public CollectorStatusJob(IConfigServer configServer, IConfigSubscriptionsMgr subscriptionsMgr, string instanceId,
		bool isForceMonitorServicesStatus, bool isCalculateStatusTask, bool isDailyTask)
	{
		_configServer = configServer;
		_subscriptionsMgr = subscriptionsMgr;
		_instanceId = instanceId;
	}

	public Operation Start()
	{
		_operation = new Operation();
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
		private volatile bool _stopped;

		public AsyncResult GetAsyncResult() => _asyncResult;

		public void Stop()
		{
			_stopped = true;
		}

		internal void Run()
		{
			try
			{
				if (!_stopped)
					_asyncResult.Result = CollectorStatusBuilder.BuildCollectorStatus(null, new LogLevelFilterResult(false));
			}
			finally
			{
				_asyncResult.CompletedEvent.Set();
			}
		}
	}

	internal sealed class AsyncResult
	{
		public ManualResetEvent CompletedEvent { get; } = new ManualResetEvent(false);

		public CollectorStatus Result { get; internal set; }
	}
}
