/*
 * Stands in for item status storage by writing each call as a debug log line that starts with the
 * item's host key and an event label. The only thing it keeps is one flag. That flag starts false,
 * becomes true on AddCollectFinished and is never reset. So IsCollectFinished reports true for the
 * rest of the instance's life, and neither clear method changes it.
 */
using Common.Logging;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Stub
{
    internal class ItemStatusStub : IItemStatus, IStatusClient
    {
        /// <summary>
        /// Host key that identifies the item and forms the first field of every log line.
        /// </summary>
        private readonly HostItemKey _itemKey;
        /// <summary>
        /// Only the constructor and AddCollectFinished write this flag, and it is the only state
        /// that affects a return value.
        /// </summary>
        private bool _isCollectFinished;

        public ItemStatusStub(HostItemKey itemKey)
        {
            this._itemKey = itemKey;
            this._isCollectFinished = false;
        }

        private static readonly ILog LOGGER = LogManager.GetCurrentClassLogger();

        public void AddError(string error)
        {
            LOGGER.DebugFormat("{0}:{1}{2}", this._itemKey, "ItemKey", error, new object[] { });
        }

        public void AddWarning(string error)
        {
            LOGGER.DebugFormat("{0}:{1}{2}", this._itemKey, "ItemKey", error, new object[] { });
        }

        public void AddError(string activity, string error)
        {
            LOGGER.DebugFormat("{0}:{1}{2}:{3}", new object[] { this._itemKey, "ItemKey", activity, error });
        }

        public void AddWarning(string activity, string error)
        {
            LOGGER.DebugFormat("{0}:{1}{2}:{3}", new object[] { this._itemKey, "ItemKey", activity, error });
        }

        public void Clear(string activity)
        {
            LOGGER.DebugFormat("{0}:{1}{2}", this._itemKey, "ClearItemKey", activity, new object[] { });
        }

        public void AddCollectError(string error)
        {
            // Collect errors, failures and warnings differ only in their label; nothing is counted
            // or stored.
            LOGGER.DebugFormat("{0}:{1}{2}", this._itemKey, "CollectErrorItemKey", error, new object[] { });
        }

        public void AddCollectFailed(string error)
        {
            LOGGER.DebugFormat("{0}:{1}{2}", this._itemKey, "CollectFailedItemKey", error, new object[] { });
        }

        public void AddCollectWarning(string error)
        {
            LOGGER.DebugFormat("{0}:{1}{2}", this._itemKey, "CollectWarningItemKey", error, new object[] { });
        }

        public void AddCollectFinished()
        {
            LOGGER.DebugFormat("{0}:{1}", new object[] { this._itemKey, "CollectFinishedItemKey" });
            // The flag is set after logging, and repeated calls leave it true.
            this._isCollectFinished = true;
        }

        public bool IsCollectFinished()
        {
            // Queries are logged too, so each poll adds a debug line.
            LOGGER.DebugFormat("{0}:{1}", new object[] { this._itemKey, "IsCollectFinished" });
            return this._isCollectFinished;
        }

        public void ClearCollectErrors()
        {
            // This only logs; the finished flag stays as it is.
            LOGGER.DebugFormat("{0}:{1}", new object[] { this._itemKey, "ClearErrors" });
        }

        public void ClearCollectWarnings()
        {
            LOGGER.DebugFormat("{0}:{1}", new object[] { this._itemKey, "ClearCollectWarnings" });
        }
    }
}
