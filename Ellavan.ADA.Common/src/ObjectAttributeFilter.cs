/*
 * Matches a snapshot line when its object passes a type filter for two configured types and a
 * further configured attribute on that line is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;

/// <summary>
/// Matches snapshot lines of certain object types that have a specific attribute set.
/// </summary>
internal sealed class ObjectAttributeFilter : ISnapshotMatcher
{
    private readonly ISnapshotMatcher _TypeFilter;

    public ObjectAttributeFilter()
    {
        _TypeFilter = new ObjectTypeFilter(new List<string> { ResourceStrings.GetString(-1403016113), ResourceStrings.GetString(-1403143676) });
    }

    public bool Matches(SnapshotMapData mapData, string line)
    {
        // Any exception during matching is traced together with the line and counts as no match,
        // so one malformed line does not stop the caller.
        try
        {
            if (_TypeFilter.Matches(mapData, line))
            {
                return !string.IsNullOrEmpty(ADObject.GetObjectAttribute(line, ResourceStrings.GetString(-1403143658)));
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(ResourceStrings.GetString(-1403143646), line, ex);
        }
        return false;
    }
}
