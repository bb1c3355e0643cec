// Retention proxy for the SynchronizeUIStateOperationService log, written from RetentionLog, its only caller: the
// service's own events pass through unchanged; the run's failure and success go through the
// retention executor in OperationServiceCoreLogRetentionProxyBase.
#region Using

using System;

using Ellavan.Common.Sit.RetentionExecutor;

using Ellavan.Common.Sit.OperationService;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService;
	internal class SynchronizeUIStateOperationServiceLogRetentionProxy
		: OperationServiceCoreLogRetentionProxyBase<ILog>, ILog
	{
		public SynchronizeUIStateOperationServiceLogRetentionProxy(ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void CheckRemoteStorageSessionFailed(DateTime dateTime, Exception exception)
		{
			this.target.CheckRemoteStorageSessionFailed(dateTime, exception);
		}
	}
}
