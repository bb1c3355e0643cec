/*
 * Answers, for one host item, whether its errors, warnings, collect events and session-import
 * events are suppressed, by testing fixed codes against the set the provider returns on each call;
 * an empty set suppresses nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Spa.Common.Provider;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator.Filter.AIC
{
    using System.Security.Cryptography.X509Certificates;

    internal class AicItemLogEventFilter : IStateInTimeItemLogEventFilter
    {
        private readonly IProvider<ICollection<int>> filtered;

        public AicItemLogEventFilter(IProvider<ICollection<int>> filtered)
        {
            this.filtered = filtered;
        }

        public bool IsErrorFiltered()
        {
            return this.filtered.Get().Contains(3138);
        }

        public bool IsWarningFiltered()
        {
            return this.filtered.Get().Contains(3139);
        }

        public bool IsCollectErrorFiltered()
        {
            return this.filtered.Get().Contains(3236);
        }

        public bool IsCollectFailedFiltered()
        {
            return this.filtered.Get().Contains(3237);
        }

        public bool IsCollectWarningFiltered()
        {
            return this.filtered.Get().Contains(3238);
        }

        /// <summary>
        /// 3132 and 3133 are the same codes StateInTimeItemLogEventFilter checks for historical
        /// session import, unlike the other codes in this class.
        /// </summary>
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
            return this.IsErrorFiltered();
        }

        /// <summary>
        /// Zero-session import outcomes reuse the general item codes: failure maps to 3138 through
        /// IsErrorFiltered and warning to 3139 through IsWarningFiltered.
        /// </summary>
        public bool IsZeroSessionImportWarningFiltered()
        {
            return this.IsWarningFiltered();
        }
    }
}
