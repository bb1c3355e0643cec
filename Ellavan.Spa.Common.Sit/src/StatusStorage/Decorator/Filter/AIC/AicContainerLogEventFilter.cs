/*
 * Answers, for one container, whether container-level errors, warnings and historical session
 * import failures are suppressed, by checking fixed codes against the set of filtered codes from
 * the injected provider. Questions about a single item go to an item filter that the context
 * provider returns for that HostItemKey, so item rules stay apart from this container's codes. The
 * filtered set is fetched from the provider on every check rather than held here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator.Filter.AIC
{
    internal class AicContainerLogEventFilter : IStateInTimeContainerLogEventFilter
    {
        private readonly IProvider<ICollection<int>> filtered;

        private readonly IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemHostLogEventFilterProvider;

        public AicContainerLogEventFilter(IProvider<ICollection<int>> filtered, IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemHostLogEventFilterProvider)
        {
            this.filtered = filtered;
            this.itemHostLogEventFilterProvider = itemHostLogEventFilterProvider;
        }

        public bool IsErrorFiltered()
        {
            // Filtered only when 3136 is in the set; an empty set filters nothing.
            return this.filtered.Get().Contains(3136);
        }

        public bool IsWarningFiltered()
        {
            return this.filtered.Get().Contains(3137);
        }

        public bool IsImportHistoricalSessionFailedFiltered()
        {
            return this.filtered.Get().Contains(3131);
        }

        public bool IsZeroSessionImportFailedFiltered()
        {
            // A zero-session import failure has no code of its own here, so it is filtered exactly
            // when 3136 is.
            return this.IsErrorFiltered();
        }

        public bool IsItemZeroSessionImportFailedFiltered(HostItemKey item)
        {
            // Delegates to the filter the context provider returns for this item, so the answer
            // comes from that item's codes and not from this container's.
            return this.itemHostLogEventFilterProvider.Get(item).IsZeroSessionImportFailedFiltered();
        }

        public bool IsItemZeroSessionImportWarningFiltered(HostItemKey item)
        {
            return this.itemHostLogEventFilterProvider.Get(item).IsZeroSessionImportWarningFiltered();
        }

        public bool IsItemHistoricalSessionImportFailedFiltered(HostItemKey item)
        {
            return this.itemHostLogEventFilterProvider.Get(item).IsHistoricalSessionImportFailedFiltered();
        }

        public bool IsItemHistoricalSessionImportWarningFiltered(HostItemKey item)
        {
            return this.itemHostLogEventFilterProvider.Get(item).IsHistoricalSessionImportWarningFiltered();
        }
    }
}
