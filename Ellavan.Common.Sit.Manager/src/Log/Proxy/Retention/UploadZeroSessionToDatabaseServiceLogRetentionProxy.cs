// Retention proxy for the UploadZeroSessionToDatabaseService log, written from RetentionLog, its only caller: the
// service's own events pass through unchanged; the run's failure and success go through the
// retention executor in OperationServiceCoreLogRetentionProxyBase.
namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using System;
    using Ellavan.Common.Sit.RetentionExecutor;

    using Ellavan.Common.Sit.Keys;
    using Ellavan.Common.Sit.Sessions.Session.Zero;
    internal class UploadZeroSessionToDatabaseServiceLogRetentionProxy : OperationServiceCoreLogRetentionProxyBase<OperationService.Container.UploadZeroSessionToDatabaseService.ILog>, OperationService.Container.UploadZeroSessionToDatabaseService.ILog
	{
		public UploadZeroSessionToDatabaseServiceLogRetentionProxy(OperationService.Container.UploadZeroSessionToDatabaseService.ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void CheckSnapshotFailed(ZeroSessionSnapshotKey snapshotKey, Exception ex)
		{
			this.target.CheckSnapshotFailed(snapshotKey, ex);
		}

		public bool ItemUploadFailed(ItemKey key, Exception ex)
		{
			return this.target.ItemUploadFailed(key, ex);
		}

		public bool ItemUploadWarning(ItemKey key, Exception ex)
		{
			return this.target.ItemUploadWarning(key, ex);
		}
	}
}
