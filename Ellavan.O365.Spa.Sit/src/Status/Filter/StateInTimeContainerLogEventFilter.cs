/*
 * Answers the container decorators' question of whether an event should be dropped. Container-wide
 * checks look for a fixed event number in the collection of ignored log event numbers from the
 * provider. Item-level checks hand off to the item filter that the context provider returns for
 * the given HostItemKey.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    internal class StateInTimeContainerLogEventFilter : ISpoStateInTimeContainerLogEventFilter
    {
        private readonly IProvider<ICollection<int>> _ignoreLogEventsProvider;
        private readonly IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> _hostItemKeyFilterProvider;

        public StateInTimeContainerLogEventFilter(IProvider<ICollection<int>> ignoreLogEventsProvider,
            IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> hostItemKeyFilterProvider)
        {
            _ignoreLogEventsProvider = ignoreLogEventsProvider;
            _hostItemKeyFilterProvider = hostItemKeyFilterProvider;
        }

        /// <summary>
        /// Get is called on every check rather than cached here, so each answer follows the
        /// collection the provider returns at that moment. If it returns {3127, 3232}, for example,
        /// IsErrorFiltered and IsClassificationContainerFailedFiltered return true and the other
        /// container-wide checks return false.
        /// </summary>
        public bool IsErrorFiltered()
        {
            return _ignoreLogEventsProvider.Get().Contains(3127);
        }

        public bool IsWarningFiltered()
        {
            return _ignoreLogEventsProvider.Get().Contains(3128);
        }

        public bool IsImportHistoricalSessionFailedFiltered()
        {
            return _ignoreLogEventsProvider.Get().Contains(3131);
        }

        /// <summary>
        /// This check has no event number of its own: ignoring 3127 also suppresses zero-session
        /// import container failures.
        /// </summary>
        public bool IsZeroSessionImportFailedFiltered()
        {
            return IsErrorFiltered();
        }

        /// <summary>
        /// The container filter holds no per-item rules itself. Each item question goes to the
        /// filter resolved for that key.
        /// </summary>
        public bool IsItemZeroSessionImportFailedFiltered(HostItemKey hostItemKey)
        {
            return _hostItemKeyFilterProvider.Get(hostItemKey).IsZeroSessionImportFailedFiltered();
        }

        public bool IsItemZeroSessionImportWarningFiltered(HostItemKey hostItemKey)
        {
            return _hostItemKeyFilterProvider.Get(hostItemKey).IsZeroSessionImportWarningFiltered();
        }

        public bool IsItemHistoricalSessionImportFailedFiltered(HostItemKey hostItemKey)
        {
            return _hostItemKeyFilterProvider.Get(hostItemKey).IsHistoricalSessionImportFailedFiltered();
        }

        public bool IsItemHistoricalSessionImportWarningFiltered(HostItemKey hostItemKey)
        {
            return _hostItemKeyFilterProvider.Get(hostItemKey).IsHistoricalSessionImportWarningFiltered();
        }

        public bool IsClassificationContainerFailedFiltered()
        {
            return _ignoreLogEventsProvider.Get().Contains(3232);
        }

        public bool IsClassificationItemFailedFiltered()
        {
            return _ignoreLogEventsProvider.Get().Contains(3234);
        }
    }
}
