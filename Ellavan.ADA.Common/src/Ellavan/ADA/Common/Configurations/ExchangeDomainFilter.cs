/*
 * Accepts a ServerCatalog whose Domain equals the given name ignoring case. When an inner filter
 * was supplied, that filter must accept it too; a null inner filter counts as accepting.
 */
using System;

namespace Ellavan.ADA.Common.Configurations
{
    public class ExchangeDomainFilter : IExchangeFilter, IFilter<ServerCatalog>
    {
        string _domainName;
        IExchangeFilter _filter;

        public ExchangeDomainFilter(string domainName)
        {
            _domainName = domainName;
        }

        public bool Filter(ServerCatalog obj)
        {
            return (_filter != null ? _filter.Filter(obj) : true) &&
                    obj.Domain.Equals(_domainName, StringComparison.OrdinalIgnoreCase);
        }

        public ExchangeDomainFilter(string domainName, IExchangeFilter filter) : this(domainName)
        {
            _filter = filter;
        }
    }
}
