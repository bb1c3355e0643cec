/*
 * Internal contract that builds a dictionary from object Guid to SnapshotMapData.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    internal interface ISnapshotMap
    {
        IDictionary<Guid, SnapshotMapData> CreateMap();
    }
}
