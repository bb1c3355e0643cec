// Lost from the tree; written from their callers (StorageFactory, SnapshotRetentionManager) in the
// way SnapshotInformationManager lists snapshots: a snapshot's time comes from its file name.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
    internal static class SnapshotInfoLoader
    {
        public static SnapshotInformation Create(string snapshotName)
        {
            return new SnapshotInformation { Name = snapshotName, TimeOfSnapshot = DateTimeFileRepositoryManager.GetFileDateTime(snapshotName) };
        }
    }

    internal static class SnapshotInformationHelper
    {
        /// <summary>The snapshots taken at or after from and before to.</summary>
        public static IEnumerable<SnapshotInformation> Filter(IEnumerable<SnapshotInformation> snapshots, DateTime from, DateTime to)
        {
            return snapshots.Where(s => s.TimeOfSnapshot >= from && s.TimeOfSnapshot < to).ToList();
        }
    }
}
