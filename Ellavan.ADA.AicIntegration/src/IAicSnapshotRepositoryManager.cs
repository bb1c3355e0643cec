/*
 * Returns a new snapshot string, the latest snapshot's information and the snapshots directory.
 */
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.AicIntegration
{
    public interface IAicSnapshotRepositoryManager
    {
        string GetNew();

        SnapshotInformation GetLatest();

        string GetSnapshotsDirectory();
    }
}
