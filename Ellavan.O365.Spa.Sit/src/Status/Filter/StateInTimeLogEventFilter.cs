/*
 * Acts as the top-level event filter for state-in-time status. It checks its own error and warning
 * IDs against a regular excluded-ID set and hands out narrower filters: for containers, keyed by
 * GUID, and for items, keyed by HostItemKey. The narrower filters come straight from injected
 * context providers, so how they are created and whether they are reused is decided there.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    internal class StateInTimeLogEventFilter : ISpoStateInTimeLogEventFilter
    {
        /// <summary>
        /// These two IDs are checked only against the regular excluded set; container and item
        /// filters carry their own IDs.
        /// </summary>
        private const int ErrorEventLogId = 3125;
        private const int WarningEventLogId = 3126;

        private readonly IProvider<ICollection<int>> m_regularExcludedEventLogIdsProvider;
        private readonly IContextProvider<Guid, ISpoStateInTimeContainerLogEventFilter> m_stateInTimeContainerLogEventFilterProvider;
        private readonly IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> m_stateInTimeItemLogEventFilterProvider;

        public StateInTimeLogEventFilter(
            IProvider<ICollection<int>> regularExcludedEventLogIdsProvider,
            IContextProvider<Guid, ISpoStateInTimeContainerLogEventFilter> stateInTimeContainerLogEventFilterProvider,
            IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> stateInTimeItemLogEventFilterProvider
            )
        {
            m_regularExcludedEventLogIdsProvider = regularExcludedEventLogIdsProvider;
            m_stateInTimeContainerLogEventFilterProvider = stateInTimeContainerLogEventFilterProvider;
            m_stateInTimeItemLogEventFilterProvider = stateInTimeItemLogEventFilterProvider;
        }

        public bool IsErrorFiltered()
        {
            return m_regularExcludedEventLogIdsProvider.Get().Contains(ErrorEventLogId);
        }

        public bool IsWarningFiltered()
        {
            return m_regularExcludedEventLogIdsProvider.Get().Contains(WarningEventLogId);
        }

        public ISpoStateInTimeContainerLogEventFilter GetSpoContainerLogEventFilter(Guid siteId)
        {
            return m_stateInTimeContainerLogEventFilterProvider.Get(siteId);
        }

        public IStateInTimeItemLogEventFilter GetItemLogEventFilter(HostItemKey hostItemKey)
        {
            return m_stateInTimeItemLogEventFilterProvider.Get(hostItemKey);
        }

        /// <summary>
        /// Explicit implementation of the base interface: callers that only know
        /// IStateInTimeLogEventFilter get the same SPO container filter as
        /// GetSpoContainerLogEventFilter, with the container id used as the site id.
        /// </summary>
        IStateInTimeContainerLogEventFilter IStateInTimeLogEventFilter.GetContainerLogEventFilter(Guid containerId)
        {
            return GetSpoContainerLogEventFilter(containerId);
        }
    }
}
