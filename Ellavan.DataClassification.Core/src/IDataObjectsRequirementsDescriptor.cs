/*
 * Disposable contract that tests an object for insert readiness, caches objects, reads the cache's
 * requirements and exposes the cached set.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    public interface IDataObjectsRequirementsDescriptor : IDisposable
    {
        bool ReadyForInsert(DataClassificationObject dataObject);

        void PutInCache(IEnumerable<DataClassificationObject> dataObjects);

        void ReadCacheRequirements();

        HashSet<DataClassificationObject> CacheDataObjects { get; }
    }
}
