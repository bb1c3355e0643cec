/*
 * Wraps a plain resolver as a chain link. The wrapped resolver is tried first, and the lookup
 * moves down the chain only when it fails.
 */
using System;

namespace Ellavan.O365.AzureAd.ManagementApi.Converter.ResolveGuid
{
    public class GuidMemberResolverChainAdapter : ChainGuidMemberResolver
    {
        private readonly IGuidMemberResolver resolver;

        public GuidMemberResolverChainAdapter(IGuidMemberResolver resolver)
        {
            this.resolver = resolver;
        }

        public override bool TryResolveGuid(Guid memberGuid, out string memberName)
        {
            return resolver.TryResolveGuid(memberGuid: memberGuid, memberName: out memberName) ||
                   base.TryResolveGuid(memberGuid: memberGuid, memberName: out memberName);
        }
    }
}
