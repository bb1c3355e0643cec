/*
 * Contract returning snapshot map data keyed by GUID.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.Snapshot;

internal interface ISnapshotMapProvider
{
    IDictionary<Guid, SnapshotMapData> GetSnapshotMaps();
}
