/*
 * Top-level filter for the whole status: decides whether general errors and warnings are
 * suppressed by looking up ids 3134 and 3135 in the provider's collection, and hands out the
 * narrower filters for a container or an item. The status decorators in this document wrap the
 * container and item statuses they return with the filters obtained here, so the decision at each
 * level comes from the filter returned for that container or item.
 */
namespace Ellavan.O365.Spa.Sit.Status.Filter.AIC
{
    using System;
    using System.Collections.Generic;

    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Common.Provider;

    /// <summary>
    /// Состояния сканирования объекта архивирования информации о безопасности.
    /// </summary>
    internal class AicLogEventFilter : IStateInTimeLogEventFilter
    {
        /// <summary>
        /// Список событий информации о безопасности.
        /// </summary>
        private readonly IProvider<ICollection<int>> _aicEventsFilterIdsProvider;
        /// <summary>
        /// Список фильтров событий информации о безопасности внутри контейнеров.
        /// </summary>
        private readonly IContextProvider<Guid, IStateInTimeContainerLogEventFilter> _containersContextProvider;
        /// <summary>
        /// Список фильтров событий информации о безопасности внутри элементов контейнера.
        /// </summary>
        private readonly IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> _itemsContextProvider;

        public AicLogEventFilter(
            IProvider<ICollection<int>> aicEventsFilterIdsProvider,
            IContextProvider<Guid, IStateInTimeContainerLogEventFilter> containersContextProvider,
            IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemsContextProvider
            )
        {
            _aicEventsFilterIdsProvider = aicEventsFilterIdsProvider;
            _containersContextProvider = containersContextProvider;
            _itemsContextProvider = itemsContextProvider;
        }

        /// <summary>
        /// Checked on every call, so the answer follows whatever collection the provider returns at
        /// that moment.
        /// </summary>
        public bool IsErrorFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3134);
        }

        public bool IsWarningFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3135);
        }

        /// <summary>
        /// Returns what the container context provider yields for this Guid;
        /// AicCommonStatusFilterDecorator pairs it with the container status of the same Guid.
        /// </summary>
        public IStateInTimeContainerLogEventFilter GetContainerLogEventFilter(Guid containerGuid)
        {
            return _containersContextProvider.Get(containerGuid);
        }

        /// <summary>
        /// The item filter for this key; GetItemStatus in BaseCommonStatusFilterDecorator pairs it
        /// with the item status of the same key.
        /// </summary>
        public IStateInTimeItemLogEventFilter GetItemLogEventFilter(HostItemKey itemGuid)
        {
            return _itemsContextProvider.Get(itemGuid);
        }
    }
}
