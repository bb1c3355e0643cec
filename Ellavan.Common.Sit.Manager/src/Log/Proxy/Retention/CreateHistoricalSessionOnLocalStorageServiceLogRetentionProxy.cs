// Retention proxy for the CreateHistoricalSessionOnLocalStorageService log, written from RetentionLog, its only caller: the
// service's own events pass through unchanged; the run's failure and success go through the
// retention executor in OperationServiceCoreLogRetentionProxyBase.
#region Using

using System;

using Ellavan.Common.Sit.RetentionExecutor;
using System.Collections.Generic;

using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService;
	internal class CreateHistoricalSessionOnLocalStorageServiceLogRetentionProxy
		: OperationServiceCoreLogRetentionProxyBase<ILog>, ILog
	{
		public CreateHistoricalSessionOnLocalStorageServiceLogRetentionProxy(ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void CheckSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshotKey, Exception exception)
		{
			this.target.CheckSnapshotFailed(zeroSessionSnapshotKey, exception);
		}

		public void HistoricalSessionCreationHasBeenMissed(IList<ZeroSessionSnapshotKey> zeroSessionSnapshotKeys, IList<HistoricalSessionSnapshotKey> historicalSessionSnapshotKeys)
		{
			this.target.HistoricalSessionCreationHasBeenMissed(zeroSessionSnapshotKeys, historicalSessionSnapshotKeys);
		}

		public void DeleteBrokenHistoricalSessionsFailed(SessionKey sessionKey, Exception exception)
		{
			this.target.DeleteBrokenHistoricalSessionsFailed(sessionKey, exception);
		}

		public void HistoricalSessionNoSuitableSnapshotForItemHasBeenFound(ItemKey itemKey)
		{
			this.target.HistoricalSessionNoSuitableSnapshotForItemHasBeenFound(itemKey);
		}
	}
}
