/*
 * Builds a fixed tree of cmdlet filters for one domain, and Predicate delegates to its root. The
 * root AndOperation composite holds an OrOperation composite plus the identity and object-path
 * filters. The OrOperation composite holds the domain filter and a nested AndOperation composite
 * made of a server filter and DefaultCmdletFilter. An event therefore has to satisfy the identity
 * and path filters, and either the domain filter or the whole server branch.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Exchange2010;

namespace Ellavan.ADA.Common.AAL
{
    public class ExchangeFullColectFilter : ICmdletFilter
    {
        private readonly CompositeCmdletFilter<AndOperation> m_logicalFilter = new CompositeCmdletFilter<AndOperation>(() => new AndOperation());
        private readonly CompositeCmdletFilter<OrOperation> m_taskObjectFilter = new CompositeCmdletFilter<OrOperation>(() => new OrOperation());
        private readonly CompositeCmdletFilter<AndOperation> m_serverRoleFilter = new CompositeCmdletFilter<AndOperation>(() => new AndOperation());

        public ExchangeFullColectFilter(string domainName)
        {
            // The OR composite is added while still empty and filled afterwards; the root holds
            // the same instance, so the later additions still count.
            m_logicalFilter.Add(m_taskObjectFilter);
            m_taskObjectFilter.Add(m_serverRoleFilter);
            m_logicalFilter.Add(new CmdletIdentityFilterForEcrReport());
            m_logicalFilter.Add(new CmdletObjectPathFilter(domainName));

            m_taskObjectFilter.Add(new CmdletDomainFilter(domainName));

            m_serverRoleFilter.Add(new CmdletServerFilter(GetServerFQDN(domainName)));
            m_serverRoleFilter.Add(new DefaultCmdletFilter());
            
        }

        /// <summary>
        /// Queried once per filter instance, so servers added to the configuration later are not in
        /// this filter's list.
        /// </summary>
        private static IEnumerable<string> GetServerFQDN(string domainName)
        {
            var servers = Singleton<ExchangeConfiguration3>.Instance.GetServers2010SP1OrLaterByDomain(domainName);
            
            return servers.ConvertAll<string>(server => server.ServerFQDN);
        }

        public bool Predicate(AALResult._Event aalEvent) { return m_logicalFilter.Predicate(aalEvent); }
    }
}
