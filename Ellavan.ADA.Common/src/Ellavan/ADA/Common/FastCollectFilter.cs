/*
 * Accepts an audit event only when two filters both pass: the identity filter for the AD identity
 * and the domain filter for the domain given at construction. They are joined by an AND composite,
 * filled once in the constructor.
 */
using System;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common
{
    public class FastCollectFilter : ICmdletFilter
    {
        private readonly CompositeCmdletFilter<AndOperation> filter =
            new CompositeCmdletFilter<AndOperation>(() => new AndOperation());

        public FastCollectFilter(string domainName)
        {
            Init(domainName);
        }

        private void Init(string domainName)
        {
            filter.Add(new CmdletIdentityFilterForWhoUpdater(Identity.AD));
            filter.Add(new CmdletDomainFilter(domainName));
        }

        public bool Predicate(AALResult._Event aalEvent)
        {
            return filter.Predicate(aalEvent);
        }
    }
}
