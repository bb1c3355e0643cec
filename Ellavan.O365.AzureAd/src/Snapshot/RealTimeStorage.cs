/*
 * Presents a read-only snapshot store and a writable real-time store as one object-properties
 * storage. Writes, deletes, commits and retention go only to the real-time store, while lookups
 * consult both. GetObjectProperties queues the snapshot's properties before the real-time ones and
 * merges them into one fresh context. Dispose releases both stores.
 */
using Ellavan.Common.Auditing.Retention;
using Ellavan.O365.AzureAd.Data;

namespace Ellavan.O365.AzureAd.Snapshot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class RealTimeStorage : IObjectPropertiesStorage, IObjectPropertiesReadOnlyStorage, IDisposable
    {
        protected readonly IRealTimeDBStorage realTimeStorage;
        protected readonly IObjectPropertiesReadOnlyStorage _snapshotStorage;

        /// <summary>
        /// The real-time store comes from the factory for the given dump path; a null snapshot
        /// storage is tolerated everywhere and simply never matches.
        /// </summary>
        public RealTimeStorage(string repositoryDumpPath, IObjectPropertiesReadOnlyStorage storage)
        {
            _snapshotStorage = storage;

            realTimeStorage = new RealTimeDBStorageFactory(repositoryDumpPath).CreateRealTimeStorage();
        }

        protected RealTimeStorage(IObjectPropertiesReadOnlyStorage storage, IRealTimeDBStorage realTimeStorage)
        {
            _snapshotStorage = storage;
            this.realTimeStorage = realTimeStorage;
        }

        public void DoRetention(DateTime retentionDate)
        {
            realTimeStorage?.DoRetention(retentionDate);
        }

        /// <summary>
        /// Throws when either store already holds the id. The new context is only returned, so
        /// nothing is stored until it is passed to Update.
        /// </summary>
        public IObjectPropertiesContext Create(Guid objectId)
        {
            if (Contains(objectId))
                throw new Exception($"Object with ID {objectId} already exists.");

            return new UpdatedObjectPropertiesContext(new ObjectPropertiesContext(objectId));
        }

        public void Update(IObjectPropertiesContext obj)
        {
            realTimeStorage.Update(obj);
        }

        public void Delete(Guid objectId)
        {
            realTimeStorage.Delete(objectId);
        }

        public void Commit()
        {
            realTimeStorage.Commit();
        }

        public IObjectPropertiesContext GetObjectProperties(Guid objectGuid)
        {
            var contexts = new Queue<IObjectPropertiesContext>();
            if (_snapshotStorage != null)
            {
                if (_snapshotStorage.Contains(objectGuid))
                    contexts.Enqueue(_snapshotStorage.GetObjectProperties(objectGuid));
            }

            // The snapshot is queued first so the real-time context is applied last during the
            // merge.
            if (realTimeStorage.Contains(objectGuid))
                contexts.Enqueue(realTimeStorage.GetObjectProperties(objectGuid));

            // When neither store has the object, a new empty context is returned; Create's
            // existence check passes because Contains uses the same two stores.
            if (contexts.Any() == false)
                return Create(objectGuid);

            return new UpdatedObjectPropertiesContext(CreateCompositeContext(objectGuid, contexts));
        }

        public bool Contains(Guid objectId)
        {
            // The real-time store is checked first; a null snapshot storage counts as not found.
            if (realTimeStorage.Contains(objectId))
                return true;
            else
                return _snapshotStorage?.Contains(objectId) == true;
        }

        public void Dispose()
        {
            // The snapshot storage passed to the constructor is disposed here too, so this object
            // owns it.
            _snapshotStorage?.Dispose();
            realTimeStorage?.Dispose();
        }

        protected static IObjectPropertiesContext CreateCompositeContext(Guid objectGuid,
            Queue<IObjectPropertiesContext> contexts)
        {
            // An empty queue yields null; GetObjectProperties never reaches this case because it
            // calls Create first.
            if (!contexts.Any())
                return null;

            var resultContext = new ObjectPropertiesContext(objectGuid);

            // Values are applied in queue order: if the snapshot has A=1, B=2 and the real-time
            // store has B=3, B=3 is applied after B=2.
            foreach (var context in contexts)
                foreach (var kvp in context)
                    resultContext.UpdatePropertyValue(kvp.Key, kvp.Value);

            return resultContext;
        }
    }
}
