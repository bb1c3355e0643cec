/*
 * Holds data shared across collections: Active Directory and group policy snapshot information,
 * each created once per instance and exposed read-only, and a replaceable list of object counts.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.Licensing.ObjectCounters;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Common.Settings
{
    public class SharedDataCollectionSettings
    {
        private SnapshotInformation activeDirectorySnapshotInformation = new SnapshotInformation();
        private SnapshotInformation groupPolicySnapshotInformation = new SnapshotInformation();
        private List<ObjectsCount> objectsCount;

        public SharedDataCollectionSettings()
        {
            ObjectsCount = new List<ObjectsCount>();
        }

        /// <summary>
        /// Callers cannot swap these two snapshot objects, only change their contents; the list, by
        /// contrast, can be replaced, even with null.
        /// </summary>
        public SnapshotInformation ActiveDirectorySnapshotInformation => activeDirectorySnapshotInformation;

        public SnapshotInformation GroupPolicySnapshotInformation => groupPolicySnapshotInformation;

        public List<ObjectsCount> ObjectsCount
        {
            get { return objectsCount; }
            set { objectsCount = value; }
        }
    }
}
