/*
 * Has the same shape as AicContainerLogEventFilter but checks 3127 and 3128 for container errors
 * and warnings. Container-level checks test fixed codes against the provider's set on each call.
 * Per-item checks delegate to the item filter that the context provider returns for a HostItemKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator.Filter
{
    internal class StateInTimeContainerLogEventFilter : IStateInTimeContainerLogEventFilter
    {
        private readonly IProvider<ICollection<int>> filtered;

        private readonly IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemHostLogEventFilterProvider;

        public StateInTimeContainerLogEventFilter(IProvider<ICollection<int>> filtered, IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemHostLogEventFilterProvider)
        {
            this.filtered = filtered;
            this.itemHostLogEventFilterProvider = itemHostLogEventFilterProvider;
        }

        public bool IsErrorFiltered()
        {
            return this.filtered.Get().Contains(3127);
        }

        public bool IsWarningFiltered()
        {
            return this.filtered.Get().Contains(3128);
        }

        public bool IsImportHistoricalSessionFailedFiltered()
        {
            // 3131 is the same code that AicContainerLogEventFilter checks for this event.
            return this.filtered.Get().Contains(3131);
        }

        public bool IsZeroSessionImportFailedFiltered()
        {
            // There is no separate code: a zero-session import failure is filtered exactly when
            // container errors (3127) are.
            return this.IsErrorFiltered();
        }

        public bool IsItemZeroSessionImportFailedFiltered(HostItemKey item)
        {
            // The item filter is resolved on each call, so each item answers from its own filter
            // rather than from this container's codes.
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
