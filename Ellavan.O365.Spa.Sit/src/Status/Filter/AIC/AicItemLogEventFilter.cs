/*
 * Answers, for one item, whether status events should be suppressed, by checking fixed event ids
 * against the collection the injected provider returns on each call. Collect and historical
 * session import checks each use an id of their own, while the zero session import checks reuse
 * the item error and warning ids.
 */
namespace Ellavan.O365.Spa.Sit.Status.Filter.AIC
{
    using System.Collections.Generic;

    using Ellavan.Spa.Common.Provider;

    /// <summary>
    /// Состояния ñêàíèðîâàíèÿ îáúåêòà àðõèâèðîâàíèÿ èíôîðìàöèè î áåçîïàñíîñòè.
    /// </summary>
    internal class AicItemLogEventFilter : IStateInTimeItemLogEventFilter
    {
        /// <summary>
        /// Список событий информации о безопасности.
        /// </summary>
        private readonly IProvider<ICollection<int>> _aicEventsFilterIdsProvider;

        public AicItemLogEventFilter(IProvider<ICollection<int>> aicEventsFilterIdsProvider)
        {
            _aicEventsFilterIdsProvider = aicEventsFilterIdsProvider;
        }

        public bool IsErrorFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3138);
        }

        public bool IsWarningFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3139);
        }

        public bool IsCollectErrorFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3236);
        }

        public bool IsCollectFailedFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3237);
        }

        public bool IsCollectWarningFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3238);
        }

        /// <summary>
        /// Warning and failure use different ids, so historical import warnings can be suppressed
        /// while historical import failures still get through.
        /// </summary>
        public bool IsHistoricalSessionImportWarningFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3132);
        }

        public bool IsHistoricalSessionImportFailedFiltered()
        {
            return _aicEventsFilterIdsProvider.Get().Contains(3133);
        }

        /// <summary>
        /// Zero session import outcomes follow the item error and warning ids 3138 and 3139, so
        /// suppressing an item's errors also suppresses its zero session import failures.
        /// </summary>
        public bool IsZeroSessionImportFailedFiltered()
        {
            return IsErrorFiltered();
        }

        public bool IsZeroSessionImportWarningFiltered()
        {
            return IsWarningFiltered();
        }
    }
}
