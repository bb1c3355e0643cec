/*
 * Shared core of the filtering status decorators: error and warning messages are checked against
 * the top-level filter and dropped when it says so, while Clear, available containers and success
 * reports go through unchanged. Item statuses are handed out wrapped with the item's own filter,
 * so filtering continues below this level. The class does not declare ICommonStatus itself;
 * derived classes declare that interface, and AicCommonStatusFilterDecorator adds
 * GetContainerStatus.
 */
namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    using System;
    using System.Collections.Generic;

    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Common.Sit.StatusStorage;

    /// <summary>
    /// Базовый декоратор <see cref="ICommonStatus"/>, отбрасывающий отфильтрованные ошибки и предупреждения.
    /// </summary>
    internal abstract class BaseCommonStatusFilterDecorator
    {
        private readonly ICommonStatus _commonStatus;
        private readonly IStateInTimeLogEventFilter _stateInTimeLogEventFilter;

        protected BaseCommonStatusFilterDecorator(ICommonStatus commonStatus, IStateInTimeLogEventFilter stateInTimeLogEventFilter)
        {
            _commonStatus = commonStatus;
            _stateInTimeLogEventFilter = stateInTimeLogEventFilter;
        }

        public void Clear(string msg)
        {
            _commonStatus.Clear(msg);
        }

        public void AddError(string msg)
        {
            // A filtered message is discarded silently: nothing reaches the wrapped status and the
            // caller is not told. The filter is asked on every call, not once at construction.
            if (_stateInTimeLogEventFilter.IsErrorFiltered())
                return;
            _commonStatus.AddError(msg);
        }

        public void AddWarning(string msg)
        {
            if (_stateInTimeLogEventFilter.IsWarningFiltered())
                return;
            _commonStatus.AddWarning(msg);
        }

        public void AddError(string msg, string fullInfo)
        {
            if (_stateInTimeLogEventFilter.IsErrorFiltered())
                return;
            _commonStatus.AddError(msg, fullInfo);
        }

        public void AddWarning(string msg, string fullInfo)
        {
            if (_stateInTimeLogEventFilter.IsWarningFiltered())
                return;
            _commonStatus.AddWarning(msg, fullInfo);
        }

        /// <summary>
        /// Not filtered; setting available containers and reporting import successes are never
        /// suppressed.
        /// </summary>
        public void SetAvailableContainers(IDictionary<Guid, IEnumerable<HostItemKey>> availableContainers)
        {
            _commonStatus.SetAvailableContainers(availableContainers);
        }

        public IItemStatus GetItemStatus(HostItemKey hostItemKey)
        {
            // The unfiltered item status is wrapped, so later item-level reports go through
            // ItemStatusFilterDecorator together with the filter for the same key.
            var itemStatus = _commonStatus.GetItemStatus(hostItemKey);
            return new ItemStatusFilterDecorator(itemStatus, _stateInTimeLogEventFilter.GetItemLogEventFilter(hostItemKey));
        }

        public void AddZeroSessionImportSucceeded(Guid containerGuid, IEnumerable<HostItemKey> hostItemKeys)
        {
            _commonStatus.AddZeroSessionImportSucceeded(containerGuid, hostItemKeys);
        }
        public void AddHistoricalSessionImportSucceeded(Guid containerGuid, IEnumerable<HostItemKey> hostItemKeys, DateTime sessionDate)
        {
            _commonStatus.AddHistoricalSessionImportSucceeded(containerGuid, hostItemKeys, sessionDate);
        }
    }
}
