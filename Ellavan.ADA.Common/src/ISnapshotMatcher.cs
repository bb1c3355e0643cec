/*
 * Contract testing whether a value matches given snapshot map data.
 */
using Ellavan.ADA.Common.Snapshot;

internal interface ISnapshotMatcher
{
    bool Matches(SnapshotMapData mapData, string value);
}
