/*
 * Base of a chain of GUID-to-name resolvers in which each link hands the lookup to the next one.
 * With no next link, the lookup fails with a null name.
 */
using System;

namespace Ellavan.O365.AzureAd.ManagementApi.Converter.ResolveGuid
{
    public abstract class ChainGuidMemberResolver : IGuidMemberResolver
    {
        private ChainGuidMemberResolver next;

        public virtual bool TryResolveGuid(Guid memberGuid, out string memberName)
        {
            memberName = null;
            var resolver = next;
            return resolver?.TryResolveGuid(memberGuid: memberGuid, memberName: out memberName) ?? false;
        }

        public void AddNext(ChainGuidMemberResolver next)
        {
            // Walks to the tail, so links are tried in the order they were added.
            if (this.next != null) this.next.AddNext(next: next);
            else this.next = next;
        }

        /// <summary>
        /// A plain resolver is wrapped in an adapter so it can join the chain.
        /// </summary>
        public void AddNext(IGuidMemberResolver resolver)
        {
            var chainLink = new GuidMemberResolverChainAdapter(resolver: resolver);
            AddNext(next: chainLink);
        }
    }
}
