/*
 * Top-level filter that decides whether common-status errors and warnings are suppressed, by
 * testing 3134 and 3135 against the provider's set on each call. It also hands out per-container
 * filters keyed by Guid and per-item filters keyed by HostItemKey from two context providers.
 * CommonStatusClientStorageAccessorFilterDecorator uses these to wrap container and item statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator.Filter.AIC
{
    using System.Security.Cryptography.X509Certificates;

    internal class AicLogEventFilter : IStateInTimeLogEventFilter
    {
        private readonly IProvider<ICollection<int>> filtered;

        private readonly IContextProvider<Guid, IStateInTimeContainerLogEventFilter> containerLogEventFilterProvider;

        private readonly IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemHostLogEventFilterProvider;

        public AicLogEventFilter(IProvider<ICollection<int>> filtered, IContextProvider<Guid, IStateInTimeContainerLogEventFilter> containerLogEventFilterProvider, IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemHostLogEventFilterProvider)
        {
            this.filtered = filtered;
            this.containerLogEventFilterProvider = containerLogEventFilterProvider;
            this.itemHostLogEventFilterProvider = itemHostLogEventFilterProvider;
        }

        public bool IsErrorFiltered()
        {
            return this.filtered.Get().Contains(3134);
        }

        public bool IsWarningFiltered()
        {
            return this.filtered.Get().Contains(3135);
        }

        public IStateInTimeContainerLogEventFilter GetContainerLogEventFilter(Guid id)
        {
            // The lookup is left wholly to the context provider, and this class keeps no per-id
            // state.
            return this.containerLogEventFilterProvider.Get(id);
        }

        public IStateInTimeItemLogEventFilter GetItemLogEventFilter(HostItemKey item)
        {
            return this.itemHostLogEventFilterProvider.Get(item);
        }
    }
}
