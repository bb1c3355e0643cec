// Added: missing from the tree; written from their callers (DiffQueryWorkflowManager,
// SnapshotRetentionManager, StateInTimeUploader, RealTimeProvider, AzureSnapshotInfoFactory, and
// 106's SnapshotLoader): the snapshot list of a snapshot folder, and the snapshot file header.
using System.Globalization;

namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// The snapshots of a folder, as the earlier (Meissa) data collection reads them.
    /// </summary>
    internal class SnapshotInformationManagerFactory : ISnapshotInformationManagerFactory
    {
        public SnapshotInformationManager GetManager(string name)
        {
            return new SnapshotInformationManager(new SnapshotRepositoryManager(name));
        }
    }

    /// <summary>
    /// The snapshots of a folder, written with a header of the current snapshot format version.
    /// </summary>
    public class SnapshotInformationManagerFactoryNew : ISnapshotInformationManagerFactory
    {
        /// <summary>The version of the snapshot format the collector writes (AzureAdSnapshotCollector).</summary>
        public const int CurrentSnapshotVersion = 2;

        public SnapshotInformationManager GetManager(string name)
        {
            return new SnapshotInformationManager(new SnapshotRepositoryManager(name));
        }
    }

    /// <summary>
    /// The first line of a snapshot file: "SnapshotHeader Version=&lt;n&gt;". It is not an object
    /// line, so the snapshot map (FileBasedSnapshotMap) passes over it.
    /// </summary>
    public static class SnapshotHeaderStringConverter
    {
        private const string Prefix = "SnapshotHeader Version=";

        public static string Convert(SnapshotHeader header)
        {
            return Prefix + header.Version.ToString(CultureInfo.InvariantCulture);
        }
    }
}
