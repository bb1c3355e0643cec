/*
 * Looks up a member name for a GUID, returning whether one was found.
 */
using System;

namespace Ellavan.O365.AzureAd.ManagementApi.Converter.ResolveGuid
{
    public interface IGuidMemberResolver
    {
        bool TryResolveGuid(Guid memberGuid, out string memberName);
    }
}
