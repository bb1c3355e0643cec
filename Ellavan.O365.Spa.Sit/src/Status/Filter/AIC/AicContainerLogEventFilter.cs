/*
 * Answers, for one container, whether status events should be suppressed, by checking whether
 * fixed event ids appear in the collection returned by the injected provider. Container-level
 * questions are decided here, while item-level questions fetch that item's own filter from the
 * context provider by HostItemKey and ask it. The provider's Get is called anew on every check
 * rather than read once in the constructor.
 */
namespace Ellavan.O365.Spa.Sit.Status.Filter.AIC
{
    using System.Collections.Generic;

    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Common.Provider;

    /// <summary>
    /// Состоянияñêàíèðîâàíèÿ îáúåêòà àðõèâèðîâàíèÿ èíôîðìàöèè î áåçîïàñíîñòè.
    /// </summary>
    internal class AicContainerLogEventFilter : IStateInTimeContainerLogEventFilter
    {
        /// <summary>
        /// Список событий информации о безопасности.
        /// </summary>
        private readonly IProvider<ICollection<int>> _aicEventsFilterIdsProvider;
        /// <summary>
        /// Список фильтров событий информации о безопасности внутри элементов контейнера.
        /// </summary>
        private readonly IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> _itemsContextProvider;

        public AicContainerLogEventFilter(IProvider<ICollection<int>> aicEventsFilterIdsProvider, IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemsContextProvider)
        {
            _aicEventsFilterIdsProvider = aicEventsFilterIdsProvider;
            _itemsContextProvider = itemsContextProvider;
        }

        /// <summary>
        /// True when the provider's collection contains 3136; for example, a collection of {3131,
        /// 3136} makes both this and IsImportHistoricalSessionFailedFiltered return true.
        /// </summary>
        public bool IsErrorFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3136);
        }

        public bool IsWarningFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3137);
        }

        public bool IsImportHistoricalSessionFailedFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3131);
        }

        /// <summary>
        /// Shares the error id 3136, so container zero session import failures cannot be suppressed
        /// separately from container errors.
        /// </summary>
        public bool IsZeroSessionImportFailedFiltered()
        {
            return IsErrorFiltered();
        }

        /// <summary>
        /// Despite its name the parameter is a HostItemKey; each call looks up that item's filter
        /// and defers to it.
        /// </summary>
        public bool IsItemZeroSessionImportFailedFiltered(HostItemKey itemGuid)
        {
            return _itemsContextProvider.Get(itemGuid).IsZeroSessionImportFailedFiltered();
        }

        public bool IsItemZeroSessionImportWarningFiltered(HostItemKey itemGuid)
        {
            return _itemsContextProvider.Get(itemGuid).IsZeroSessionImportWarningFiltered();
        }

        public bool IsItemHistoricalSessionImportFailedFiltered(HostItemKey itemGuid)
        {
            return _itemsContextProvider.Get(itemGuid).IsHistoricalSessionImportFailedFiltered();
        }

        public bool IsItemHistoricalSessionImportWarningFiltered(HostItemKey itemGuid)
        {
            return _itemsContextProvider.Get(itemGuid).IsHistoricalSessionImportWarningFiltered();
        }
    }
}
