// Retention proxy for the RemoveExpiredHistoricalSessionsService log, written from RetentionLog, its only caller: the
// service's own events pass through unchanged; the run's failure and success go through the
// retention executor in OperationServiceCoreLogRetentionProxyBase.
#region Using

using System;

using Ellavan.Common.Sit.RetentionExecutor;

using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Historical;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService;
	internal class RemoveExpiredHistoricalSessionsServiceLogRetentionProxy
		: OperationServiceCoreLogRetentionProxyBase<ILog>, ILog
	{
		public RemoveExpiredHistoricalSessionsServiceLogRetentionProxy(ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void RemoveExpiredHistoricalSessionFailed(SessionKey sessionKey, Exception exception)
		{
			this.target.RemoveExpiredHistoricalSessionFailed(sessionKey, exception);
		}

		public void RemoveExpiredHistoricalSessionSucceeded(SessionKey sessionKey)
		{
			this.target.RemoveExpiredHistoricalSessionSucceeded(sessionKey);
		}

		public void TraceCalculationOfExpiredHistoricalSession(SessionKey sessionKey, bool startSnapshotExists, int startTimeOffset, int endTimeOffset)
		{
			this.target.TraceCalculationOfExpiredHistoricalSession(sessionKey, startSnapshotExists, startTimeOffset, endTimeOffset);
		}
	}
}
