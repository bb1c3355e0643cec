/*
 * Collects the distinct paths of data classification objects into a set. The custom comparer keys
 * that set on path ignoring case, type and raw type. Update turns each object into a cache entry
 * and adds it unless an equal entry is already present, and Dispose empties the set.
 */
using System;
using System.Collections.Generic;
using Ellavan.DataClassification.Settings;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    public class DataClassificationPathsCache : IDataClassificationPathsCache, IDisposable
    {
        private readonly HashSet<DataClassificationPathCache> _pathsToBeScanned;

        public DataClassificationPathsCache()
        {
            _pathsToBeScanned = new HashSet<DataClassificationPathCache>(new DataClassificationPathCacheEqualityComparer());
        }
        public void Update(HashSet<DataClassificationObject> dataObjects)
        {
            foreach (var dcObject in dataObjects)
                AddToCache(dcObject);
        }

        private void AddToCache(DataClassificationObject dcObject)
        {
            var dcObjectCache = ConvertTo(dcObject);
            // When an equal entry already exists, the earlier one is kept, so its page id and
            // parent page id are not replaced by the newer object's values.
            if (!Paths.Contains(dcObjectCache))
                Paths.Add(dcObjectCache);
        }

        /// <summary>
        /// Virtual so a subclass can change which object fields are copied into the cache entry.
        /// </summary>
        protected virtual DataClassificationPathCache ConvertTo(DataClassificationObject dcObject)
        {
            var result = new DataClassificationPathCache
                         {
                             Path = dcObject.PageUrl,
                             Type = dcObject.Type,
                             RawType = dcObject.RawType,
                             PageId = dcObject.PageId,
                             ParentPageId = dcObject.ParentPageId
                         };
            return result;
        }

        public void Dispose()
        {
            Paths.Clear();
        }
        public HashSet<DataClassificationPathCache> Paths => _pathsToBeScanned;
    }
}
