// Retention proxy for the InitiateCollectionService log, written from RetentionLog, its only caller: the
// service's own events pass through unchanged; the run's failure and success go through the
// retention executor in OperationServiceCoreLogRetentionProxyBase.
#region Using

using System;

using Ellavan.Common.Sit.RetentionExecutor;

using Ellavan.Common.Sit.OperationService;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService;
	internal class InitiateCollectionServiceLogRetentionProxy
		: OperationServiceCoreLogRetentionProxyBase<ILog>, ILog
	{
		public InitiateCollectionServiceLogRetentionProxy(ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void GetCurrentInitiateDateTimeFailed(Exception exception)
		{
			this.target.GetCurrentInitiateDateTimeFailed(exception);
		}

		public void SetCurrentInitiateDateTimeFailed(Exception exception)
		{
			this.target.SetCurrentInitiateDateTimeFailed(exception);
		}
	}
}
