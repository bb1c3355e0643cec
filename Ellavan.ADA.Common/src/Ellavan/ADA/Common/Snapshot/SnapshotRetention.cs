/*
 * Deletes snapshot files in a directory whose snapshot time is older than the configured number of
 * days, but keeps the newest snapshot even when it is itself out of date.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.Snapshot
{
    public class SnapshotRetention
    {
        private readonly int m_retentionDays;
        private readonly string m_snapshotExtension;

        public SnapshotRetention(int retentionDays, string extension)
        {
            this.m_retentionDays = retentionDays;
            this.m_snapshotExtension = extension;
        }

        public void RetainExceptLast(string directory)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            var snapshotInformationManager = new SnapshotInformationManager(directory, this.m_snapshotExtension, SnapshotType.File, false);

            var snapshotsMetadata = snapshotInformationManager.Snapshots.ToList();
            // For example, with 30 retention days and snapshots taken 40, 35 and 10 days ago, the
            // first two are out of date and deleted; if only the 40- and 35-day ones exist, the
            // 35-day one is kept as the newest.
            var threshold = DateTime.UtcNow - new TimeSpan(this.m_retentionDays, 0, 0, 0);

            var snapshotsOutOfDate = snapshotsMetadata.Where(x => x.TimeOfSnapshot < threshold).ToList();
            // Returning here also guarantees that the full list is non-empty before Last is called
            // below; the exclusion further down compares times, so any out-of-date snapshot
            // sharing the newest time is kept too.
            if (!snapshotsOutOfDate.Any())
            {
                return;
            }

            var lastSnapshotMetadata = snapshotsMetadata.OrderBy(x => x.TimeOfSnapshot).Last();

            Trace.TraceInformation("$Last_snapshot_will_not_be_deleted$" + (lastSnapshotMetadata.Name ?? string.Empty) + "$Snapshot_message_end$");

            foreach (var snapshotMetadata in snapshotsOutOfDate.Where(x => x.TimeOfSnapshot != lastSnapshotMetadata.TimeOfSnapshot))
            {
                Trace.TraceInformation("$Old_snapshot_will_be_removed$" + (snapshotMetadata.Name ?? string.Empty) + "$Snapshot_message_end$");
                FileHelper.DeleteFileSafe(snapshotMetadata.Name);
            }
        }
    }
}
