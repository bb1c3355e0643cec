/*
 * Contract for managing an item's timestamped snapshots: collecting a new one, listing or removing
 * existing ones by their timestamp key, and cleaning leftovers under a retention configuration.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;

namespace Ellavan.Common.Sit.Collect
{
    public interface IItemSnapshotCollector
    {
        void RemoveSnapshot(DateTime snapshotKey);

        IReadOnlyDictionary<DateTime, ISnapshotHolder> GetAvailableSnapshot();

        void Clean(CleanSnapshotCollectorConfiguration cleanCollectorConfiguration);

        void Collect(object collectConfiguration, ICollectLog collectLog, ICancellationToken cancellationToken);
    }
}
