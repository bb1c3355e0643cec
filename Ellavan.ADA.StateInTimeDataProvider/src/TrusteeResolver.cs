/*
 * Wraps a directory object in an access entry and assigns its principal id and access mask. A
 * trustee with a SID gets the allocator's id for that SID; one without gets the next free id. The
 * entry is marked new in both cases, and a null descriptor gives mask 0.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using System.Security.Principal;

internal sealed class TrusteeResolver
{
    private SidIdAllocator _sidIdAllocator;

    public TrusteeResolver(SidIdAllocator sidIdAllocator)
    {
        _sidIdAllocator = sidIdAllocator;
    }

    public AccessEntry WrapObject(ADObject adObject)
    {
        AccessEntry entry = new AccessEntry();
        entry.Trustee(adObject);
        return entry;
    }

    public void AssignTrustee(AccessEntry entry, SecurityDescriptorEntity descriptor)
    {
        string sid = entry.Trustee().GetSid();
        if (!string.IsNullOrEmpty(sid))
        {
            // The SID string is parsed by SecurityIdentifier, which throws on malformed input.
            entry.PrincipalId(_sidIdAllocator.GetOrAssignId(new SecurityIdentifier(sid)));
            entry.IsNew = true;
        }
        else
        {
            entry.PrincipalId(_sidIdAllocator.GetNextId());
            entry.IsNew = true;
        }

        // The descriptor's id, not a rights mask, is stored as the access mask, with 0 when there
        // is no descriptor.
        entry.AccessMask(descriptor?.Id ?? 0L);
    }
}
