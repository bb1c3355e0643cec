/*
 * Exposes ActiveDirectoryToExchange filtering through three interfaces, and Filter simply calls
 * the ADChangeElem overload. The optional exchangePropertyContainer is passed straight through to
 * ActiveDirectoryToExchange.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ChangesProcessors;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class ExchangeChangesFilter : IChangesProcessor, INativeChangeProcessor, IListFilter<ADChangeElem>
    {
        private readonly ActiveDirectoryToExchange _attributesFilter;

        public ExchangeChangesFilter(string domainName, EllavanLists.IOmitContainer exchangePropertyContainer = null)
        {
            _attributesFilter = new ActiveDirectoryToExchange(domainName, exchangePropertyContainer);
        }

        public void ProcessChanges(IList<IChange> changes)
        {
            // The as-cast passes null for lists that are not ADChanges.
            _attributesFilter.FilterExchangeChanges(changes as ADChanges);
        }

        public void ProcessChanges(IList<ADChangeElem> changes)
        {
            _attributesFilter.FilterExchangeChanges(changes);
        }

        public void Filter(IList<ADChangeElem> items)
        {
            ProcessChanges(items);
        }
    }
}
