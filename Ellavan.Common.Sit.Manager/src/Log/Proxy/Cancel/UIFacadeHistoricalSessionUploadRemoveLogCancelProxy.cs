/*
 * Wraps the log for removing and uploading historical sessions so that cancellation stops the
 * operation rather than being reported as a failure. Start and success notifications always pass
 * straight through. Each of the three failure callbacks first checks for
 * OperationCanceledException and throws a new one to the caller. Otherwise it forwards to the
 * wrapped log.
 */
namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using System;

    using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;

    using Keys = Ellavan.Common.Sit.Keys;

    internal class UIFacadeHistoricalSessionUploadRemoveLogCancelProxy : IHistoricalSessionUploadRemoveLog
    {
        private readonly IHistoricalSessionUploadRemoveLog target;

        public UIFacadeHistoricalSessionUploadRemoveLogCancelProxy(IHistoricalSessionUploadRemoveLog target)
        {
            // A null target fails at construction, not on the first log call.
            this.target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public void RemovingHistoricalSessionStarted(Keys.ContainerKey key, DateTime time)
        {
            this.target.RemovingHistoricalSessionStarted(key, time);
        }

        public void RemovingHistoricalSessionSucceded(Keys.ContainerKey key, DateTime time)
        {
            this.target.RemovingHistoricalSessionSucceded(key, time);
        }

        public bool RemoveHistoricalSessionFailed(Keys.ContainerKey key, DateTime time, Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                // This throws out of the log call into the code that reported the failure, and the
                // wrapped log's handler is skipped. For example, a TaskCanceledException during
                // removal ends here as an OperationCanceledException whose InnerException is that
                // task exception.
                throw new OperationCanceledException(null, ex);
            }

            // For a non-cancellation failure, the wrapped log's boolean answer is returned
            // unchanged to the caller.
            return this.target.RemoveHistoricalSessionFailed(key, time, ex);
        }

        public void UploadingHistoricalSessionStarted(Keys.ContainerKey key, DateTime time)
        {
            this.target.UploadingHistoricalSessionStarted(key, time);
        }

        public void UploadingHistoricalSessionSucceded(Keys.ContainerKey key, DateTime time)
        {
            this.target.UploadingHistoricalSessionSucceded(key, time);
        }

        public bool UploadingHistoricalSessionFailed(Keys.ContainerKey key, DateTime time, Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                throw new OperationCanceledException(null, ex);
            }

            return this.target.UploadingHistoricalSessionFailed(key, time, ex);
        }

        public bool UploadingItemHistoricalSessionFailed(Keys.ItemKey key, DateTime time, StatusLevel stLevel, Exception ex)
        {
            // Item-level failures follow the same rule as session failures, whatever the stLevel
            // value.
            if (ex is OperationCanceledException)
            {
                throw new OperationCanceledException(null, ex);
            }

            return this.target.UploadingItemHistoricalSessionFailed(key, time, stLevel, ex);
        }
    }
}
