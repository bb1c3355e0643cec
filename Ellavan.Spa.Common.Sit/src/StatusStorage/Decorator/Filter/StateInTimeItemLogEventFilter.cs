/*
 * Item-level filter that answers whether errors, warnings, collect events and session-import
 * events are suppressed for one host item. It tests fixed codes against the set the provider
 * returns on each call, and an empty set suppresses nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Spa.Common.Provider;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator.Filter
{
    internal class StateInTimeItemLogEventFilter : IStateInTimeItemLogEventFilter
    {
        private readonly IProvider<ICollection<int>> filtered;

        public StateInTimeItemLogEventFilter(IProvider<ICollection<int>> filtered)
        {
            this.filtered = filtered;
        }

        public bool IsErrorFiltered()
        {
            return this.filtered.Get().Contains(3129);
        }

        public bool IsWarningFiltered()
        {
            return this.filtered.Get().Contains(3130);
        }

        public bool IsCollectErrorFiltered()
        {
            // The collect codes 3228 to 3230 are distinct from the general item codes 3129 and
            // 3130, so collect events can be filtered independently of other item errors and
            // warnings.
            return this.filtered.Get().Contains(3228);
        }

        public bool IsCollectFailedFiltered()
        {
            return this.filtered.Get().Contains(3229);
        }

        public bool IsCollectWarningFiltered()
        {
            return this.filtered.Get().Contains(3230);
        }

        public bool IsHistoricalSessionImportWarningFiltered()
        {
            return this.filtered.Get().Contains(3132);
        }

        public bool IsHistoricalSessionImportFailedFiltered()
        {
            return this.filtered.Get().Contains(3133);
        }

        public bool IsZeroSessionImportFailedFiltered()
        {
            // Zero-session import failure and warning reuse 3129 and 3130 rather than having codes
            // of their own.
            return this.IsErrorFiltered();
        }

        public bool IsZeroSessionImportWarningFiltered()
        {
            return this.IsWarningFiltered();
        }
    }
}
