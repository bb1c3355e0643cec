// Retention proxy for the RemoveExpiredSnapshotsFromZeroSessionService log, written from RetentionLog, its only caller: the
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
    using static Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService;
	internal class RemoveExpiredSnapshotsFromZeroSessionServiceLogRetentionProxy
		: OperationServiceCoreLogRetentionProxyBase<ILog>, ILog
	{
		public RemoveExpiredSnapshotsFromZeroSessionServiceLogRetentionProxy(ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void RemoveExpiredZeroSessionSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			this.target.RemoveExpiredZeroSessionSnapshotFailed(zeroSessionSnapshotKey, exception);
		}
	}
}
