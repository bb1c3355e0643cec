/*
 * Wraps the zero-session database upload log so that cancellation surfaces as an exception. It
 * does this at all three reporting points: the snapshot check, item failures and item warnings.
 * Each one rethrows an OperationCanceledException with the original inside. Otherwise the call is
 * forwarded to the target held by the base class.
 */
namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using System;

    using Ellavan.Common.Sit.Keys;
    using Ellavan.Common.Sit.Sessions.Session.Zero;

    internal class UploadZeroSessionToDatabaseServiceLogCancelProxy : OperationServiceCoreLogProxyBase<OperationService.Container.UploadZeroSessionToDatabaseService.ILog>, OperationService.Container.UploadZeroSessionToDatabaseService.ILog
    {
        public UploadZeroSessionToDatabaseServiceLogCancelProxy(OperationService.Container.UploadZeroSessionToDatabaseService.ILog target)
            : base(target)
        {
        }

        public void CheckSnapshotFailed(ZeroSessionSnapshotKey snapshotKey, Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                // A cancelled snapshot check is not logged; the throw ends the check for the
                // caller.
                throw new OperationCanceledException(null, ex);
            }

            this.target.CheckSnapshotFailed(snapshotKey, ex);
        }

        public bool ItemUploadFailed(ItemKey key, Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                throw new OperationCanceledException(null, ex);
            }

            // Non-cancellation failures return the target's boolean decision unchanged.
            return this.target.ItemUploadFailed(key, ex);
        }

        public bool ItemUploadWarning(ItemKey key, Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                // Warnings get the same test, so cancellation reported as a warning also throws
                // rather than returning a boolean.
                throw new OperationCanceledException(null, ex);
            }

            return this.target.ItemUploadWarning(key, ex);
        }
    }
}
