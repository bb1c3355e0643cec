/*
 * Merges an object's property contexts from a snapshot storage and an alert-dump storage into one
 * context per object id. GetObjectProperties collects the matching snapshot contexts first,
 * dropping any whose ObjectId is a key of the backlink map. It then appends every matching alert
 * context and groups the whole list by ObjectId. CreateCompositeContext folds each group into a
 * new ObjectPropertiesContext, which is wrapped in a TrackedPropertiesContext. Only the snapshot
 * storage may be null, and it is then skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.Common.Snapshot
{
    public class BacklinkRealTimeReadOnlyStorage<T> : IObjectPropertiesReadOnlyStorage<T>
    {
        private IObjectPropertiesReadOnlyStorage<T> _alertDumpStorage;
        private IObjectPropertiesReadOnlyStorage<T> _snapshotStorage;
        /// <summary>
        /// Only the keys are read: a snapshot context whose ObjectId is a key here is left out, so
        /// that object is served from the alert storage alone.
        /// </summary>
        private readonly IDictionary<Guid, Guid> _backlinkMap;

        public BacklinkRealTimeReadOnlyStorage(IObjectPropertiesReadOnlyStorage<T> alertDumpStorage, IObjectPropertiesReadOnlyStorage<T> snapshotStorage, IDictionary<Guid, Guid> backlinkMap)
        {
            _alertDumpStorage = alertDumpStorage;
            _snapshotStorage = snapshotStorage;
            _backlinkMap = backlinkMap;
        }


        public IEnumerable<IObjectPropertiesContext> GetObjectProperties(T id)
        {
            IObjectPropertiesContext objectPropertiesContext;
            var list = new List<IObjectPropertiesContext>();

            if (_snapshotStorage != null)
            {
                if (_snapshotStorage.Contains(id))
                    foreach (var snapshotContext in _snapshotStorage.GetObjectProperties(id))
                    {
                        objectPropertiesContext = snapshotContext;
                        if (_backlinkMap.ContainsKey(objectPropertiesContext.ObjectId))
                            continue;
                        list.Add(objectPropertiesContext);
                    }
            }
            if (_alertDumpStorage.Contains(id))
            {
                foreach (var alertContext in _alertDumpStorage.GetObjectProperties(id))
                    list.Add(alertContext);
            }
            // GroupBy keeps groups in order of first appearance and keeps element order inside a
            // group, so for one ObjectId the snapshot contexts reach CreateCompositeContext before
            // the alert ones. The query is deferred and runs only when the caller enumerates it.
            if (((list != null) && list.Any<IObjectPropertiesContext>()))
                return list.GroupBy<IObjectPropertiesContext, Guid>(a => a.ObjectId).Select<IGrouping<Guid, IObjectPropertiesContext>, TrackedPropertiesContext>(a => new TrackedPropertiesContext(CreateCompositeContext(a.Key, a)));
            // Returns an empty array rather than null when neither storage yielded anything.
            return new IObjectPropertiesContext[0];
        }

        /// <summary>
        /// Returns null for an empty sequence, but groups from GetObjectProperties always hold at
        /// least one element. Properties are copied context by context in sequence order, each key
        /// and value passed to UpdatePropertyValue.
        /// </summary>
        protected static IObjectPropertiesContext CreateCompositeContext(Guid objectGuid, IEnumerable<IObjectPropertiesContext> contexts)
        {
            if (!contexts.Any<IObjectPropertiesContext>())
                return null;

            var objectPropertiesContext = new ObjectPropertiesContext(objectGuid);

            foreach (var context in contexts)
            {
                foreach (var keyValuePair in context)
                    objectPropertiesContext.UpdatePropertyValue(keyValuePair.Key, keyValuePair.Value);
            }

            return objectPropertiesContext;
        }

        public virtual IEnumerable<IObjectPropertiesContext> StorageObjects
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The alert storage is checked first; snapshot storage is consulted only when alerts lack
        /// the id, and only when it is not null.
        /// </summary>
        public bool Contains(T id)
        {
            if (!_alertDumpStorage.Contains(id))
                return this._snapshotStorage != null && this._snapshotStorage.Contains(id);

            return true;
        }
    }
}
