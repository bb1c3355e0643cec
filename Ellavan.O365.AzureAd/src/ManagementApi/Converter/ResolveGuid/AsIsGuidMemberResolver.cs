/*
 * Ends a resolver chain so that it never fails: when no later link resolves the GUID, its string
 * form becomes the name.
 */
using System;

namespace Ellavan.O365.AzureAd.ManagementApi.Converter.ResolveGuid
{
    public class AsIsGuidMemberResolver : ChainGuidMemberResolver
    {

        public override bool TryResolveGuid(Guid memberGuid, out string memberName)
        {
            if (base.TryResolveGuid(memberGuid: memberGuid, out memberName))
                return true;
            memberName = memberGuid.ToString();
            return true;
        }
    }
}
