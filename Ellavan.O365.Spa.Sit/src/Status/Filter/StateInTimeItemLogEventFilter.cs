/*
 * Answers, for one host item, whether each of several item-level event kinds is suppressed, by
 * looking up fixed event IDs in the set of excluded IDs supplied by the injected provider. Every
 * check calls the provider's Get afresh, so a change in what the provider returns shows up on the
 * next call without rebuilding this object.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    internal class StateInTimeItemLogEventFilter : IStateInTimeItemLogEventFilter
    {
        /// <summary>
        /// Each constant is one event ID that the matching Is...Filtered method looks up in the
        /// excluded set; a check reports true only when its ID is present.
        /// </summary>
        private const int ErrorEventLogId = 3129;
        private const int WarningEventLogId = 3130;
        private const int CollectErrorEventLogId = 3228;
        private const int CollectFailedEventLogId = 3229;
        private const int CollectWarningEventLogId = 3230;
        private const int HistoricalSessionImportWarningEventLogId = 3132;
        private const int HistoricalSessionImportFailedEventLogId = 3133;

        private readonly IProvider<ICollection<int>> m_excludedEventLogIdsProvider;

        public StateInTimeItemLogEventFilter(IProvider<ICollection<int>> excludedEventLogIdsProvider)
        {
            m_excludedEventLogIdsProvider = excludedEventLogIdsProvider;
        }

        public bool IsErrorFiltered()
        {
            return m_excludedEventLogIdsProvider.Get().Contains(ErrorEventLogId);
        }

        public bool IsWarningFiltered()
        {
            return m_excludedEventLogIdsProvider.Get().Contains(WarningEventLogId);
        }

        public bool IsCollectErrorFiltered()
        {
            return m_excludedEventLogIdsProvider.Get().Contains(CollectErrorEventLogId);
        }

        public bool IsCollectFailedFiltered()
        {
            return m_excludedEventLogIdsProvider.Get().Contains(CollectFailedEventLogId);
        }

        public bool IsCollectWarningFiltered()
        {
            return m_excludedEventLogIdsProvider.Get().Contains(CollectWarningEventLogId);
        }

        public bool IsHistoricalSessionImportWarningFiltered()
        {
            return m_excludedEventLogIdsProvider.Get().Contains(HistoricalSessionImportWarningEventLogId);
        }

        public bool IsHistoricalSessionImportFailedFiltered()
        {
            return m_excludedEventLogIdsProvider.Get().Contains(HistoricalSessionImportFailedEventLogId);
        }

        /// <summary>
        /// The zero-session import checks have no IDs of their own and reuse the error and warning
        /// IDs, so excluding the error ID also suppresses zero-session import failures, and the
        /// warning ID does the same for zero-session import warnings.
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
