/*
 * Contract that loads a sequence of SnapshotInformation records.
 */
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public interface ISnapshotInfoLoader
    {
        IEnumerable<SnapshotInformation> LoadSnapshotInformation();
    }
}
