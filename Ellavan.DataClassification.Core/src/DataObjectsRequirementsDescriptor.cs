using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Objects with no insert requirements (file servers): every object is ready for insert, so
    /// nothing is held back. Objects put in the cache wait there until the cached upload; a
    /// derived descriptor decides readiness and reads what the cached objects need.
    /// </summary>
    public class DataObjectsRequirementsDescriptor : IDataObjectsRequirementsDescriptor
    {
        private readonly HashSet<DataClassificationObject> cacheDataObjects = new HashSet<DataClassificationObject>();

        public HashSet<DataClassificationObject> CacheDataObjects => this.cacheDataObjects;

        public virtual bool ReadyForInsert(DataClassificationObject dataObject)
        {
            return true;
        }

        public virtual void PutInCache(IEnumerable<DataClassificationObject> dataObjects)
        {
            this.cacheDataObjects.UnionWith(dataObjects);
        }

        public virtual void ReadCacheRequirements()
        {
        }

        public virtual void Dispose()
        {
            this.cacheDataObjects.Clear();
        }
    }
}
