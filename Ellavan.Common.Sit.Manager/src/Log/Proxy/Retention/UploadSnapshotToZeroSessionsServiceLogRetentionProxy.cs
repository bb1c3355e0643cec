// Retention proxy for the UploadSnapshotToZeroSessionsService log, written from RetentionLog, its only caller: the
// service's own events pass through unchanged; the run's failure and success go through the
// retention executor in OperationServiceCoreLogRetentionProxyBase.
namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using System;
    using Ellavan.Common.Sit.RetentionExecutor;
    internal class UploadSnapshotToZeroSessionsServiceLogRetentionProxy : OperationServiceCoreLogRetentionProxyBase<OperationService.Item.UploadSnapshotToZeroSessionsService.ILog>, OperationService.Item.UploadSnapshotToZeroSessionsService.ILog
	{
		public UploadSnapshotToZeroSessionsServiceLogRetentionProxy(OperationService.Item.UploadSnapshotToZeroSessionsService.ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void UploadSnapshotToZeroSessionFailed(DateTime time, Exception ex)
		{
			this.target.UploadSnapshotToZeroSessionFailed(time, ex);
		}
	}
}
