/*
 * Wraps an IItemStatus and suppresses item-level error, warning and collect events whose filter
 * check reports them as ignored, forwarding the rest to the inner status. Only the Add methods
 * that carry a message are filtered. Clearing, marking collection finished and querying that flag
 * always reach the inner status, so its collect state stays accurate even when messages are
 * dropped.
 */
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    internal class ItemStatusFilterDecorator : IItemStatus
    {
        private readonly IStateInTimeItemLogEventFilter _stateInTimeItemLogEventFilter;
        private readonly IItemStatus _itemStatus;

        public ItemStatusFilterDecorator(IItemStatus itemStatus, IStateInTimeItemLogEventFilter stateInTimeItemLogEventFilter)
        {
            _itemStatus = itemStatus;
            _stateInTimeItemLogEventFilter = stateInTimeItemLogEventFilter;
        }

        public void Clear(string key)
        {
            _itemStatus.Clear(key);
        }

        /// <summary>
        /// Both AddError overloads share IsErrorFiltered, so the details argument has no effect on
        /// the decision. The same holds for AddWarning.
        /// </summary>
        public void AddError(string message)
        {
            if (!_stateInTimeItemLogEventFilter.IsErrorFiltered())
            {
                _itemStatus.AddError(message);
            }
        }

        public void AddWarning(string message)
        {
            if (!_stateInTimeItemLogEventFilter.IsWarningFiltered())
            {
                _itemStatus.AddWarning(message);
            }
        }

        public void AddError(string message, string details)
        {
            if (!_stateInTimeItemLogEventFilter.IsErrorFiltered())
            {
                _itemStatus.AddError(message, details);
            }
        }

        public void AddWarning(string message, string details)
        {
            if (!_stateInTimeItemLogEventFilter.IsWarningFiltered())
            {
                _itemStatus.AddWarning(message, details);
            }
        }

        /// <summary>
        /// Collect error, collect failed and collect warning each have their own filter check, so
        /// one can be ignored while the others are still recorded.
        /// </summary>
        public void AddCollectError(string message)
        {
            if (!_stateInTimeItemLogEventFilter.IsCollectErrorFiltered())
            {
                _itemStatus.AddCollectError(message);
            }
        }

        public void AddCollectFailed(string message)
        {
            if (!_stateInTimeItemLogEventFilter.IsCollectFailedFiltered())
            {
                _itemStatus.AddCollectFailed(message);
            }
        }

        public void AddCollectWarning(string message)
        {
            if (!_stateInTimeItemLogEventFilter.IsCollectWarningFiltered())
            {
                _itemStatus.AddCollectWarning(message);
            }
        }

        /// <summary>
        /// This call is not filtered, so suppressing messages never stops the inner status from
        /// learning that collection finished, which IsCollectFinished then reports.
        /// </summary>
        public void AddCollectFinished()
        {
            _itemStatus.AddCollectFinished();
        }

        public bool IsCollectFinished()
        {
            return _itemStatus.IsCollectFinished();
        }

        public void ClearCollectErrors()
        {
            _itemStatus.ClearCollectErrors();
        }

        public void ClearCollectWarnings()
        {
            _itemStatus.ClearCollectWarnings();
        }
    }
}
