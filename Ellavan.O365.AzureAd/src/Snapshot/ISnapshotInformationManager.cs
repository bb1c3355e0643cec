/*
 * Contracts for moving through a sequence of snapshots, with Previous and Next taken relative to a
 * given snapshot, and an internal factory that returns a SnapshotInformationManager for a name.
 */
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public interface ISnapshotInformationManager
    {
        IEnumerable<SnapshotInformation> Snapshots { get; }

        SnapshotInformation Previous(SnapshotInformation snapshot);

        SnapshotInformation Next(SnapshotInformation snapshot);
    }

    /// <summary>
    /// Returns the concrete manager type, not the interface.
    /// </summary>
    internal interface ISnapshotInformationManagerFactory
    {
        SnapshotInformationManager GetManager(string name);
    }
}
