// Written from their callers in GroupMembershipSync and PrincipalSidCache: the small records the
// membership gatherer keeps per search, per retry and per principal were lost.
using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.GroupMembers;

/// <summary>Where a principal stands in the member lookup.</summary>
internal enum EntryState
{
    Pending,
    Processed,
    Failed
}

/// <summary>The id given to a principal with a SID, and its lookup state.</summary>
internal sealed class PrincipalEntry
{
    public int Id { get; set; }

    public EntryState State { get; set; }
}

/// <summary>
/// A principal without a resolved SID: the id computed for it once it is stored, and the ids of the
/// groups it was found in.
/// </summary>
internal sealed class GroupEntry
{
    public int? ComputedId { get; set; }

    public HashSet<int> Indexes { get; set; }
}

/// <summary>One member lookup of a group: its attempts so far, and whether the title is asked for.</summary>
internal sealed class SearchState
{
    public PrincipalInfo GroupPrincipalInfo { get; set; }

    public int RequestStartedTimes { get; set; }

    public bool FetchedTitle { get; set; }
}

/// <summary>A started asynchronous lookup page and the search it belongs to.</summary>
internal sealed class PendingSearch
{
    public IAsyncResult Task { get; set; }

    public SearchState Session { get; set; }
}

/// <summary>A search waiting in the retry queue until BeginRetryTime.</summary>
internal sealed class RetryEntry
{
    public SearchState Request { get; set; }

    public DateTime BeginRetryTime { get; set; }
}

/// <summary>The lookups a principal cache offers (PrincipalSidCache).</summary>
internal abstract class PrincipalSourceBase<TPrincipal>
{
}

/// <summary>Compares SIDs in binary form by content, so equal SIDs in separate arrays match.</summary>
internal sealed class SidByteComparer : IEqualityComparer<byte[]>
{
    public bool Equals(byte[] x, byte[] y)
    {
        if (ReferenceEquals(x, y))
            return true;
        if (x == null || y == null || x.Length != y.Length)
            return false;
        for (int i = 0; i < x.Length; i++)
        {
            if (x[i] != y[i])
                return false;
        }
        return true;
    }

    public int GetHashCode(byte[] obj)
    {
        int hash = 17;
        foreach (byte b in obj)
            hash = hash * 31 + b;
        return hash;
    }
}
