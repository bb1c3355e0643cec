/*
 * Assigns long IDs from one counter that starts at 1. A repeated SID always gets its first ID
 * back.
 */
using System.Collections.Generic;
using System.Security.Principal;

internal sealed class SidIdAllocator
{
    private Dictionary<SecurityIdentifier, long> lookupedIds = new Dictionary<SecurityIdentifier, long>();
    private long nextIdToUse                                = 1L;

    public SidIdAllocator()
    {
    }

    public long GetOrAssignId(SecurityIdentifier distributionListSid)
    {
        long result;
        if (!lookupedIds.TryGetValue(distributionListSid, out result))
        {
            result = nextIdToUse++;
            lookupedIds.Add(distributionListSid, result);
        }
        return result;
    }

    public long GetNextId()
    {
        // This draws from the same counter. For example, GetOrAssignId(A) gives 1, then GetNextId
        // gives 2, GetOrAssignId(B) gives 3, and GetOrAssignId(A) gives 1 again.
        return nextIdToUse++;
    }
}
