// Retention proxy for the CollectSnapshotService log, written from RetentionLog, its only caller: the
// service's own events pass through unchanged; the run's failure and success go through the
// retention executor in OperationServiceCoreLogRetentionProxyBase.
#region Using

using System;

using Ellavan.Common.Sit.RetentionExecutor;

using Ellavan.Common.Sit.OperationService;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using static Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService;
	internal class CollectSnapshotServiceLogRetentionProxy
		: OperationServiceCoreLogRetentionProxyBase<ILog>, ILog
	{
		public CollectSnapshotServiceLogRetentionProxy(ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void SetLastCollectionStartedDateTimeFailed(Exception exception)
		{
			this.target.SetLastCollectionStartedDateTimeFailed(exception);
		}

		public void CollectErrorHasOccured(string message)
		{
			this.target.CollectErrorHasOccured(message);
		}

		public void CollectWarningHasOccured(string message)
		{
			this.target.CollectWarningHasOccured(message);
		}
	}
}
