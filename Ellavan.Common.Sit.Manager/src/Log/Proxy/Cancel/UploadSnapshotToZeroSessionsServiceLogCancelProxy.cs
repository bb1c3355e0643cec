/*
 * Wraps the log for uploading a snapshot to zero sessions. A cancellation reported as a failure is
 * turned into a thrown OperationCanceledException; any other failure goes to the target held by
 * the base class.
 */
namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using System;

    internal class UploadSnapshotToZeroSessionsServiceLogCancelProxy : OperationServiceCoreLogProxyBase<OperationService.Item.UploadSnapshotToZeroSessionsService.ILog>, OperationService.Item.UploadSnapshotToZeroSessionsService.ILog
    {
        public UploadSnapshotToZeroSessionsServiceLogCancelProxy(OperationService.Item.UploadSnapshotToZeroSessionsService.ILog target)
            : base(target)
        {
        }

        public void UploadSnapshotToZeroSessionFailed(DateTime time, Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                // The time and the exception never reach the target in this case.
                throw new OperationCanceledException(null, ex);
            }

            this.target.UploadSnapshotToZeroSessionFailed(time, ex);
        }
    }
}
