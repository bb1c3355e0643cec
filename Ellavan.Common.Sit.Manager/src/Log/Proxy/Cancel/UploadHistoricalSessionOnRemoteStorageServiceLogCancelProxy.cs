/*
 * Wraps the remote storage upload log for historical sessions. A failed upload caused by
 * cancellation is rethrown to the caller, not logged. Only this failure callback is defined here;
 * it uses the target held by the shared proxy base class.
 */
namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using System;

    using Ellavan.Common.Sit.Sessions.ContainerSessions;

    internal class UploadHistoricalSessionOnRemoteStorageServiceLogCancelProxy : OperationServiceCoreLogProxyBase<OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog>, OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog
    {
        public UploadHistoricalSessionOnRemoteStorageServiceLogCancelProxy(OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog target)
            : base(target)
        {
        }

        public void UploadHistoricalSessionOnRemoteStorageFailed(SessionKey key, Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                // Subclasses such as TaskCanceledException match too. The original stays available
                // as InnerException.
                throw new OperationCanceledException(null, ex);
            }

            this.target.UploadHistoricalSessionOnRemoteStorageFailed(key, ex);
        }
    }
}
