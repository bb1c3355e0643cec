// Retention proxy for the RemoveDublicatedSnapshotsFromZeroSessionOperationService log, written from RetentionLog, its only caller: the
// service's own events pass through unchanged; the run's failure and success go through the
// retention executor in OperationServiceCoreLogRetentionProxyBase.
#region Using

using System;

using Ellavan.Common.Sit.RetentionExecutor;

using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService;
	internal class RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogRetentionProxy
		: OperationServiceCoreLogRetentionProxyBase<ILog>, ILog
	{
		public RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogRetentionProxy(ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void RemoveDuplicatedSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			this.target.RemoveDuplicatedSnapshotFailed(zeroSessionSnapshotKey, exception);
		}
	}
}
