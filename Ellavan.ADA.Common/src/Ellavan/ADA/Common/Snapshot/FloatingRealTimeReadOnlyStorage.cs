/*
 * Answers property lookups for an object by merging two sources, snapshot contexts and alert-dump
 * contexts. When the snapshot source has nothing for the id, it falls back to snapshot contexts
 * looked up by the alert's object Guid. All contexts that share an ObjectId are flattened into one
 * ObjectPropertiesContext. Each result is wrapped in a TrackedPropertiesContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Common.Snapshot
{
    public class FloatingRealTimeReadOnlyStorage<T> : IObjectPropertiesReadOnlyStorage<T>
    {
        protected IObjectPropertiesReadOnlyStorage<T> AlertDumpStorage;
        protected IObjectPropertiesReadOnlyStorage<T> SnapshotStorage;
        protected IObjectPropertiesReadOnlyStorage<Guid> SnapshotGuidStorage;

        public FloatingRealTimeReadOnlyStorage(IObjectPropertiesReadOnlyStorage<T> alertDumpStorage,
                                               IObjectPropertiesReadOnlyStorage<T> snapshotStorage,
                                               IObjectPropertiesReadOnlyStorage<Guid> snapshotGuidStorage)
        {
            AlertDumpStorage = alertDumpStorage;
            SnapshotStorage = snapshotStorage;
            SnapshotGuidStorage = snapshotGuidStorage;
        }

        #region IObjectPropertiesReadOnlyStorage<T> Members

        public IEnumerable<IObjectPropertiesContext> GetObjectProperties(T id)
        {
            IObjectPropertiesContext firstContext = null;

            List<IObjectPropertiesContext> contextCollection = new List<IObjectPropertiesContext>();

            // SnapshotStorage may be null, and then only alert-dump data is used.
            if (SnapshotStorage != null)
            {
                if (SnapshotStorage.Contains(id))
                    foreach (IObjectPropertiesContext context in SnapshotStorage.GetObjectProperties(id))
                    {
                        firstContext = context;
                        contextCollection.Add(firstContext);
                    }
            }
            
            

            // The flag is recorded before alert contexts are appended, so it reflects snapshot
            // results only.
            bool isSnapshotContextFound = contextCollection.Any();

            if (AlertDumpStorage.Contains(id))
                foreach (IObjectPropertiesContext alertContext in AlertDumpStorage.GetObjectProperties(id))
                {
                    contextCollection.Add(alertContext);
                }
            
            if (!contextCollection.Any()) return new IObjectPropertiesContext[] { };

            
            // The fallback keys on the ObjectId of the first collected context, which here is
            // always an alert-dump context. Insert(0) places each fallback context ahead of the
            // alert data, in reverse order of retrieval.
            if (!isSnapshotContextFound)
                foreach (IObjectPropertiesContext snapshotContext in SnapshotGuidStorage.GetObjectProperties(contextCollection.First().ObjectId))
                {
                    contextCollection.Insert(0,snapshotContext);
                }

            // Contexts are merged in list order, so alert-dump values overwrite snapshot values.
            // For example, a snapshot Name=A followed by an alert Name=B gives Name=B. The
            // projection is deferred and runs when the caller enumerates.
            return contextCollection.GroupBy(a => a.ObjectId).Select(a => (IObjectPropertiesContext)new TrackedPropertiesContext(CreateCompositeContext(a.Key, a)));
        }

        protected static IObjectPropertiesContext CreateCompositeContext(Guid objectGuid, IEnumerable<IObjectPropertiesContext> contexts)
        {
            // Returns null for an empty input. Groups produced by GroupBy always contain at least
            // one element.
            if (!contexts.Any()) return null;

            ObjectPropertiesContext res = new ObjectPropertiesContext(objectGuid);

            foreach (IObjectPropertiesContext context in contexts)
            {
                foreach (KeyValuePair<string, string> pair in context)
                {
                    res.UpdatePropertyValue(pair.Key,pair.Value);
                }
            }

            return res;
        }

        public virtual IEnumerable<IObjectPropertiesContext> StorageObjects
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        #region IPropertyReadOnlyStorage<T> Members

        public bool Contains(T id)
        {
            // SnapshotGuidStorage is not consulted, so an id known only there reports false.
            if (AlertDumpStorage.Contains(id) || (SnapshotStorage != null && SnapshotStorage.Contains(id)))
                return true;
            return false;
            
        }

        #endregion
    }

}
