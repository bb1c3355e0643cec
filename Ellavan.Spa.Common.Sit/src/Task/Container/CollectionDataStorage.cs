/*
 * Reads and writes the single CollectionData record through an IStorage, taking the lock policy
 * for each access. Every write loads the current record, or creates a new one if none exists,
 * changes only its own fields, and saves the record again, so the other fields are preserved. The
 * snapshot methods use the per-item map of upload times to decide which snapshots still need
 * uploading and to record new uploads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Loader;
using Ellavan.Spa.Common.Saver;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Storage;

namespace Ellavan.Spa.Common.Sit.Task.Container
{
    internal class CollectionDataStorage
    {
        private IStorage<CollectionData> rawStorage;
        private ILockPolicy lockPolicy;

        public CollectionDataStorage(IStorage<CollectionData> collectionDataStorage, ILockPolicy lockPolicy)
        {
            this.rawStorage = collectionDataStorage;
            this.lockPolicy = lockPolicy;
        }

        /// <summary>
        /// The stored map is first reduced to the items that still exist, then merged with the
        /// given snapshot times, keeping the later time for each item, and finally written back.
        /// </summary>
        public void UploadSnapshots(IDictionary<SnapshotKey, ISnapshotHolder> snapshots, IEnumerable<string> itemsList)
        {
            var collectionData = GetCollectionData();
            var uploadedSnapshots = GetUploadedSnapshots(collectionData);
            FilterUploadedSnapshots(itemsList, uploadedSnapshots);
            // ToDictionary throws if two snapshots share an ItemId, so the caller must pass at
            // most one snapshot per item.
            UpdateUploadedSnapshots(snapshots.ToDictionary(k => k.Key.ItemId, k => k.Key.Time), uploadedSnapshots);
            SaveUploadedSnapshots(uploadedSnapshots);
        }

        /// <summary>
        /// Keeps only the snapshots whose time differs from the recorded upload time for their
        /// item. For example, if A is recorded at T1, then A at T1 is skipped, A at T2 is returned,
        /// and an unrecorded item B is returned.
        /// </summary>
        public IDictionary<SnapshotKey, ISnapshotHolder> GetSnapshotsToUpload(IDictionary<SnapshotKey, ISnapshotHolder> snapshots)
        {
            var collectionData = GetCollectionData();
            var uploadedSnapshots = GetUploadedSnapshots(collectionData);
            var result = new Dictionary<SnapshotKey, ISnapshotHolder>();
            foreach (var snapshot in snapshots)
                if (!IsUploaded(snapshot.Key.ItemId, snapshot.Key.Time, uploadedSnapshots))
                    result.Add(snapshot.Key, snapshot.Value);
            return result;
        }

        /// <summary>
        /// Returns null when the storage holds no record.
        /// </summary>
        public CollectionData GetCollectionData()
        {
            CollectionData result = null;

            using (var autoLock = new AutoLock(lockPolicy))
            {
                var cd = LoadCollectionData();
                if (cd == null)
                    return result;
                result = cd;
            }
            return result;
        }

        public void SaveLastCollectionData(DateTime started, CollectSettings settings)
        {
            SaveCollectionData(started, settings);
        }

        public DateTime GetLastHistoricalSessionCreated()
        {
            using (var autoLock = new AutoLock(lockPolicy))
            {
                var collectionData = LoadCollectionData();
                // When no record exists yet, the default DateTime is returned.
                var result = collectionData?.LastHistoricalSessionCreated ?? default;
                return result;
            }
        }

        public void SetLastHistoricalSessionCreated(DateTime value)
        {
            using (var autoLock = new AutoLock(lockPolicy))
            {
                // A missing record is created here, so the first call also writes a new record.
                var collectionData = LoadCollectionData() ?? new CollectionData();
                collectionData.LastHistoricalSessionCreated = value;
                rawStorage.Save(collectionData);
            }
        }

        private void SaveCollectionData(DateTime started, CollectSettings settings)
        {
            using (var autoLock = new AutoLock(lockPolicy))
            {
                var currentCollectionData = LoadCollectionData() ?? new CollectionData();
                currentCollectionData.Started = started;
                currentCollectionData.Settings = settings;
                rawStorage.Save(currentCollectionData);
            }
        }

        /// <summary>
        /// Only an exact time match counts as uploaded. An earlier or later time for the same item
        /// means the snapshot is uploaded again.
        /// </summary>
        private bool IsUploaded(string id, DateTime workingTime, IDictionary<string, DateTime> uploadedSnapshots)
        {
            if (uploadedSnapshots.TryGetValue(id, out var uploadedTime))
                return workingTime.CompareTo(uploadedTime) == 0;
            return false;
        }

        private void SaveUploadedSnapshots(IDictionary<string, DateTime> uploadedSnapshots)
        {
            using (var autoLock = new AutoLock(lockPolicy))
            {
                var currentCollectionData = LoadCollectionData() ?? new CollectionData();
                // The whole uploaded list is replaced, while Started, Settings and
                // LastHistoricalSessionCreated are kept from the record that was just loaded.
                currentCollectionData.UploadedSnapshots = uploadedSnapshots.Select(k => new SerializableKeyValuePair<string, DateTime>(k.Key, k.Value)).ToList();
                rawStorage.Save(currentCollectionData);
            }
        }

        private IDictionary<string, DateTime> GetUploadedSnapshots(CollectionData collectionData)
        {
            if(collectionData == null)
                return new Dictionary<string, DateTime>();
            return collectionData.UploadedSnapshots.ToDictionary(k => k.Key, k => k.Value);
        }

        private CollectionData LoadCollectionData()
        {
            return rawStorage.Load();
        }

        /// <summary>
        /// A stored time later than the incoming one is kept, and otherwise the incoming time
        /// overwrites it. For example, if A is stored at T5, an incoming T3 leaves T5 in place,
        /// while an incoming T7 replaces it.
        /// </summary>
        private void UpdateUploadedSnapshots(IDictionary<string, DateTime> snapshots, IDictionary<string, DateTime> uploaded)
        {
            foreach (var snapshot in snapshots)
            {
                if (!uploaded.TryGetValue(snapshot.Key, out var time))
                    uploaded.Add(snapshot.Key, snapshot.Value);
                else
                {
                    if (time.CompareTo(snapshot.Value) > 0)
                        continue;
                    uploaded[snapshot.Key] = snapshot.Value;
                }
            }
        }

        private void FilterUploadedSnapshots(IEnumerable<string> existingSnaphots, IDictionary<string, DateTime> uploaded)
        {
            // Keys are gathered first and removed afterwards, because changing the dictionary
            // while it is being enumerated can invalidate the enumeration. The existing-items
            // sequence is searched once for each recorded key.
            var obsoleteKeys = new List<string>();
            foreach (var uploadedSnapshot in uploaded)
            {
                if (existingSnaphots.Contains(uploadedSnapshot.Key))
                    continue;
                obsoleteKeys.Add(uploadedSnapshot.Key);
            }
            foreach (var key in obsoleteKeys)
                uploaded.Remove(key);
        }
    }
}
