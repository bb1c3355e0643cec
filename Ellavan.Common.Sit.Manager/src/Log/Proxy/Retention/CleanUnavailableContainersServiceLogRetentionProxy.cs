// Retention proxy for the CleanUnavailableContainersService log, written from RetentionLog, its only caller: the
// service's own events pass through unchanged; the run's failure and success go through the
// retention executor in OperationServiceCoreLogRetentionProxyBase.
#region Using

using System;

using Ellavan.Common.Sit.RetentionExecutor;

using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Status;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using static Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService;
	internal class CleanUnavailableContainersServiceLogRetentionProxy
		: OperationServiceCoreLogRetentionProxyBase<ILog>, ILog
	{
		public CleanUnavailableContainersServiceLogRetentionProxy(ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void CleanContainerStorageFailed(ContainerKey containerKey, Exception exception)
		{
			this.target.CleanContainerStorageFailed(containerKey, exception);
		}

		public void CleanItemStorageFailed(ItemKey itemKey, Exception exception)
		{
			this.target.CleanItemStorageFailed(itemKey, exception);
		}

		public void CleanOperationsStorageFailed(global::Ellavan.Common.Sit.OperationService.Keys.OperationKey operationKey, Exception exception)
		{
			this.target.CleanOperationsStorageFailed(operationKey, exception);
		}

		public void CleanStorageFailed(Exception exception)
		{
			this.target.CleanStorageFailed(exception);
		}

		public void CleanSTSFailed(Exception exception)
		{
			this.target.CleanSTSFailed(exception);
		}

		public void CleanSitStatusFailed(Exception exception)
		{
			this.target.CleanSitStatusFailed(exception);
		}
	}
}
