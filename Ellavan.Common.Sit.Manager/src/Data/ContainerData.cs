/*
 * Holds a container's persisted collection bookkeeping in data-contract form: when the last
 * collection started, the keys of the last historical session snapshots created, and a status for
 * each uploaded zero-session snapshot. Instances are not changed in place. Each Set method builds
 * a new object that replaces one value and passes the other two by reference, so callers must keep
 * the returned instance. Create gives the starting state, with empty collections and
 * DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.Common.Sit.Collections.Generic;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Manager.Data
{
    [DataContract(Name = "ContainerData", Namespace = "sqla")]
    public class ContainerData
    {
        /// <summary>
        /// Private, so instances come only from Create, the Set methods, or the data contract
        /// serializer, which fills data members without calling a constructor.
        /// </summary>
        private ContainerData(DateTime lastCollectionInitiated,
            IList<HistoricalSessionSnapshotKey> lastCreatedHistoricalSessionSnapshots,
            Dictionary<ZeroSessionSnapshotKey, StatusLevel> zeroSessionUploadedSnapshotsWithStatus)
        {
            LastCollectionInitiated = lastCollectionInitiated;
            LastCreatedHistoricalSessionSnapshots = lastCreatedHistoricalSessionSnapshots;
            ZeroSessionUploadedSnapshotsWithStatus_Serializable =
                zeroSessionUploadedSnapshotsWithStatus;
        }

        [DataMember(Name = nameof(LastCollectionInitiated))]
        public DateTime LastCollectionInitiated { get; private set; }

        [DataMember(Name = nameof(LastCreatedHistoricalSessionSnapshots))]
        public IList<HistoricalSessionSnapshotKey> LastCreatedHistoricalSessionSnapshots { get; private set; }

        /// <summary>
        /// A read-only view over the serialized dictionary. It returns that same instance, so it
        /// reflects the dictionary directly rather than a snapshot of it.
        /// </summary>
        public IReadOnlyDictionary<ZeroSessionSnapshotKey, StatusLevel> ZeroSessionUploadedSnapshotsWithStatus
        {
            get
            {
                return ZeroSessionUploadedSnapshotsWithStatus_Serializable;
            }
        }

        /// <summary>
        /// The concrete Dictionary is the data member, while the public property exposes it only as
        /// IReadOnlyDictionary.
        /// </summary>
        [DataMember(Name = nameof(ZeroSessionUploadedSnapshotsWithStatus_Serializable))]
        private Dictionary<ZeroSessionSnapshotKey, StatusLevel> ZeroSessionUploadedSnapshotsWithStatus_Serializable { get; set; }

        public ContainerData SetLastCollectionInitiated(DateTime lastCollectionInitiated)
        {
            var containerData = new ContainerData(
                lastCollectionInitiated,
                LastCreatedHistoricalSessionSnapshots,
                ZeroSessionUploadedSnapshotsWithStatus_Serializable);
            return containerData;
        }

        public ContainerData SetLastCreatedHistoricalSessionSnapshots(
            IList<HistoricalSessionSnapshotKey> lastCreatedHistoricalSessionSnapshots)
        {
            // Only the new list passes through ToReadOnlyCollection; the timestamp and the
            // dictionary are shared with this instance.
            var containerData = new ContainerData(
                LastCollectionInitiated,
                lastCreatedHistoricalSessionSnapshots.ToReadOnlyCollection(),
                ZeroSessionUploadedSnapshotsWithStatus_Serializable);
            return containerData;
        }

        public ContainerData SetZeroSessionUploadedSnapshots(
            IReadOnlyDictionary<ZeroSessionSnapshotKey, StatusLevel> zeroSessionUploadedSnapshots)
        {
            var containerData = new ContainerData(
                LastCollectionInitiated,
                LastCreatedHistoricalSessionSnapshots,
                zeroSessionUploadedSnapshots.ToDictionary());
            return containerData;
        }

        public static ContainerData Create()
        {
            var containerData = new ContainerData(
                new DateTime(),
                new List<HistoricalSessionSnapshotKey>().AsReadOnly(),
                new Dictionary<ZeroSessionSnapshotKey, StatusLevel>());
            return containerData;
        }
    }
}
