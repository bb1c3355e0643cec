// Retention proxy for the UploadHistoricalSessionOnRemoteStorageService log, written from RetentionLog, its only caller: the
// service's own events pass through unchanged; the run's failure and success go through the
// retention executor in OperationServiceCoreLogRetentionProxyBase.
namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using System;
    using Ellavan.Common.Sit.RetentionExecutor;

    using Ellavan.Common.Sit.Sessions.ContainerSessions;
    internal class UploadHistoricalSessionOnRemoteStorageServiceLogRetentionProxy : OperationServiceCoreLogRetentionProxyBase<OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog>, OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog
	{
		public UploadHistoricalSessionOnRemoteStorageServiceLogRetentionProxy(OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void UploadHistoricalSessionOnRemoteStorageFailed(SessionKey key, Exception ex)
		{
			this.target.UploadHistoricalSessionOnRemoteStorageFailed(key, ex);
		}
	}
}
