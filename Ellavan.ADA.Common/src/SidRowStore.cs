/*
 * Stores snapshot rows keyed by SID in three dictionaries chosen by the kind of SID. Non-account
 * SIDs go in one. Account SIDs for which SidExtensions.IsAccountDomainSid holds go in another. The
 * remaining account SIDs are grouped by account domain and then by RID. AddRow and TryQueryMap
 * classify a SID with the same tests in the same order, so a row is found only in the bucket it
 * was added to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;

using Ellavan.ADA.Common.Snapshot;

internal sealed class SidRowStore : IObjectPropertiesStorageMap<SecurityIdentifier>, IEnumerable<MapRow>
{
    /// <summary>
    /// Rows for SIDs that are not account SIDs, keyed by the full SID.
    /// </summary>
    private readonly Dictionary<SecurityIdentifier, MapRow> _cacheOfSidKeys = new Dictionary<SecurityIdentifier, MapRow>();
    /// <summary>
    /// Maps an account domain SID to its rows keyed by RID; this is the only store that
    /// ClearDomainRows empties.
    /// </summary>
    private readonly Dictionary<SecurityIdentifier, Dictionary<Int64, MapRow>> _cacheOfAccountSids = new Dictionary<SecurityIdentifier, Dictionary<Int64, MapRow>>();
    /// <summary>
    /// Rows for account SIDs that pass IsAccountDomainSid, keyed by the full SID.
    /// </summary>
    private readonly Dictionary<SecurityIdentifier, MapRow> _cacheOfBuiltinSids = new Dictionary<SecurityIdentifier, MapRow>();

    /// <summary>
    /// Attempts to query a map using a specified SID.
    /// </summary>
    /// <param name="sid">A SID to search for.</param>
    /// <param name="mapQuery">A map to query, or <c>null</c> if no map has been found.</param>
    /// <returns><c>true</c> if the SID was found; otherwise <c>false</c>.</returns>
    public bool TryQueryMap(SecurityIdentifier sid, out MapQuery mapQuery)
    {
        mapQuery = null;

        var result = false;
        var row = default(MapRow);

        // This test order must match AddRow, because the IsAccountDomainSid branch is reached only
        // for account SIDs.
        if (!sid.IsAccountSid())
        {
            result = _cacheOfSidKeys.TryGetValue(sid, out row);
        }
        else if (SidExtensions.IsAccountDomainSid(sid))
        {
            result = _cacheOfBuiltinSids.TryGetValue(sid, out row);
        }
        else
        {
            Dictionary<Int64, MapRow> domainSids;

            // An unknown domain leaves result false and mapQuery null, and no nested map is
            // created.
            if (_cacheOfAccountSids.TryGetValue(sid.AccountDomainSid, out domainSids))
            {
                result = domainSids.TryGetValue(SidExtensions.GetRid(sid), out row);
            }
        }

        if (result)
        {
            mapQuery = new MapQuery(row);
        }

        return result;
    }

    public IEnumerator<MapRow> GetEnumerator() => (Helper(this));

    IEnumerator IEnumerable.GetEnumerator() => (GetEnumerator());

    /// <summary>
    /// Duplicate keys are silently ignored in all three buckets, including a duplicate RID in the
    /// same domain.
    /// </summary>
    internal void AddRow(SecurityIdentifier sid, MapRow row)
    {
        if (!sid.IsAccountSid())
        {
            if (!_cacheOfSidKeys.ContainsKey(sid))
            {
                _cacheOfSidKeys.Add(sid, row);
            }
        }
        else if (SidExtensions.IsAccountDomainSid(sid))
        {
            if (!_cacheOfBuiltinSids.ContainsKey(sid))
            {
                _cacheOfBuiltinSids.Add(sid, row);
            }
        }
        else
        {
            var domainSid = sid.AccountDomainSid;

            // The nested map for a domain is created on its first RID.
            if (!_cacheOfAccountSids.ContainsKey(domainSid))
            {
                _cacheOfAccountSids.Add(domainSid, new Dictionary<Int64, MapRow>());
            }

            var rid = SidExtensions.GetRid(sid);

            if (!_cacheOfAccountSids[domainSid].ContainsKey(rid))
            {
                _cacheOfAccountSids[domainSid].Add(rid, row);
            }
        }
    }

    internal void ClearDomainRows()
    {
        // Rows in the other two stores survive, so lookups for non-account SIDs and
        // IsAccountDomainSid SIDs still succeed after this call.
        _cacheOfAccountSids.Clear();
    }

    /// <summary>
    /// Yields lazily: first the IsAccountDomainSid rows, then the rows grouped by domain, then the
    /// non-account rows. Changing a dictionary while its rows are being yielded makes the next step
    /// throw InvalidOperationException.
    /// </summary>
    IEnumerator<MapRow> Helper(SidRowStore sm)
    {
        foreach (MapRow row in sm._cacheOfBuiltinSids.Values)
        {
            yield return row;
        }

        foreach (Dictionary<Int64, MapRow> dict in sm._cacheOfAccountSids.Values)
        {
            foreach (MapRow row in dict.Values)
            {
                yield return row;
            }
        }

        foreach (MapRow row in sm._cacheOfSidKeys.Values)
        {
            yield return row;
        }
    }
}
