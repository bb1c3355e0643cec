/*
 * Rolls classifications of SharePoint objects up into cached parent folders. Folders are first
 * cached by their converted type (list, site or site collection). Batch objects are then grouped
 * by parent id and their classifications merged into the cached parents, one level at a time. For
 * items under a list, the inherited Update also records them against the site collection, site and
 * list URLs, in a group keyed by the list's SourcePageId. Dispose empties every cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDataFolderClassificationsReader : ObjectsCountByClasses, IDataFolderClassificationsReader, IDisposable, IMissingFoldersReader
    {
        /// <summary>
        /// Maps an object type to the cache that holds its parent; ParentObjectsCache throws
        /// KeyNotFoundException for any type missing here, such as SiteCollection.
        /// </summary>
        private static readonly Dictionary<DataObjectType, DataObjectType> _parentCacheMap =
            new Dictionary<DataObjectType, DataObjectType>
            {
                { DataObjectType.Document, DataObjectType.List },
                { DataObjectType.ListItem, DataObjectType.List },
                { DataObjectType.List, DataObjectType.Site },
                { DataObjectType.Site, DataObjectType.SiteCollection }
            };
        private readonly ILogWriter _logWriter;

        public SharePointDataFolderClassificationsReader(ILogWriter logWriter)
        {
            _logWriter = logWriter;
            // Only these three levels are cached, so AddToObjectsCache ignores folders of every
            // other type, documents included.
            ObjectsCache = new Dictionary<DataObjectType, Dictionary<int, DataClassificationObject>>
            {
                { DataObjectType.List, new Dictionary<int, DataClassificationObject>() },
                { DataObjectType.Site, new Dictionary<int, DataClassificationObject>() },
                { DataObjectType.SiteCollection, new Dictionary<int, DataClassificationObject>() }
            };
        }

        private ILogWriter GetLogWriter()
        {
            return _logWriter;
        }

        public Dictionary<DataObjectType, Dictionary<int, DataClassificationObject>> ObjectsCache { get; }

        public Dictionary<int, DataClassificationObject> ParentObjectsCache(DataObjectType type)
        {
            return ObjectsCache[_parentCacheMap[type]];
        }

        public void Read(IEnumerable<DataClassificationObject> dcFolders, IEnumerable<DataClassificationObject> batchObjects)
        {
            batchObjects = batchObjects.ToList();
            foreach (var dcFolder in dcFolders)
            {
                UpdateObjectsCache(dcFolder);
            }
            // Order matters: sites can only take list classifications after lists have merged
            // theirs, and site collections only after sites.
            ReadCache(DataObjectType.List, batchObjects);
            // The cached lists serve as the batch for sites, grouped by each list's ParentPageId.
            ReadCache(DataObjectType.Site, ObjectsCache[DataObjectType.List].Values);
            ReadCache(DataObjectType.SiteCollection, ObjectsCache[DataObjectType.Site].Values);
        }

        public IMissingFoldersReader MissingFoldersReader => this;

        public IEnumerable<DataClassificationObject> Read(DataDiscoveryConfiguration configuration)
        {
            // Returns every cached object across all three levels; the configuration argument is
            // not used.
            return ObjectsCache.Values.SelectMany(_ => _.Values);
        }

        public void UpdateObjectsCache(DataClassificationObject dcFolder)
        {
            AddToObjectsCache(dcFolder);
        }

        public override void Dispose()
        {
            foreach (var objects in ObjectsCache)
            {
                objects.Value.Clear();
            }
            base.Dispose();
        }

        private void ReadCache(DataObjectType type, IEnumerable<DataClassificationObject> batchObjects)
        {
            using (var t = new TimeDiagnostic(GetLogWriter(), null))
            {
                var objectsCache = ObjectsCache[type];
                AddDataClassificationForFolders(objectsCache, batchObjects.ToList());
            }
        }

        private GroupObjectsCountByClasses GetDataClassificationGroup(DataClassificationObject root)
        {
            // Groups are created on first use, so lists sharing a SourcePageId add into the same
            // group.
            if (!DataClassificationGroups.ContainsKey(root.SourcePageId))
                DataClassificationGroups.Add(root.SourcePageId, new GroupObjectsCountByClasses());
            return DataClassificationGroups[root.SourcePageId];
        }

        private void AddDataClassificationForFolders(Dictionary<int, DataClassificationObject> objectsCache,
            IEnumerable<DataClassificationObject> batchObjects)
        {
            // Children are grouped by ParentPageId; for example, three items with ParentPageId 7
            // form one group that merges into cache entry 7, and groups with no cached parent are
            // skipped.
            var existingObjectsGroups = batchObjects
                .GroupBy(item => item.ParentPageId, item => item)
                .ToDictionary(_ => _.Key, _ => _);
            foreach (var existingObjectsGroup in existingObjectsGroups)
            {
                if (!objectsCache.ContainsKey(existingObjectsGroup.Key))
                    continue;
                var parentObject = objectsCache[existingObjectsGroup.Key];
                // Classifications from every child in the group, with duplicates removed.
                var ids = existingObjectsGroup.Value.SelectMany(_ => _.Classifications).ToList().Distinct().ToList();

                // The parent's classifications are replaced only when Except returns something, so
                // an unchanged parent keeps its existing list.
                if (UnionDataClassifications.Except(ids, parentObject).Any())
                {
                    parentObject.Classifications = UnionDataClassifications.Union(ids, parentObject).ToList();
                }

                // Each child is passed on, but UpdateObjectClassification acts only when the
                // parent is a list, which happens only in the first ReadCache pass.
                foreach (var item in existingObjectsGroup.Value)
                {
                    UpdateObjectClassification(parentObject, item);
                }
            }
        }

        private void AddToObjectsCache(DataClassificationObject dcFolder)
        {
            var type = SharePointDcObjectTypesQueryBuilder.ConvertTo(dcFolder.RawType);

            // The first folder cached under a PageId is kept; later folders with the same PageId
            // are dropped.
            if (!ObjectsCache.ContainsKey(type) || ObjectsCache[type].ContainsKey(dcFolder.PageId))
                return;
            ObjectsCache[type].Add(dcFolder.PageId, dcFolder);
        }

        private void UpdateObjectClassification(DataClassificationObject parent, DataClassificationObject item)
        {
            if (SharePointDcObjectTypesQueryBuilder.ConvertTo(parent.RawType) != DataObjectType.List)
                return;

            var dataClassificationGroup = GetDataClassificationGroup(parent);
            var url = parent.PageUrl;
            // The site is looked up by the list's ParentPageId and the site collection by the
            // site's ParentPageId; if either is missing, an error is logged and none of the three
            // updates runs.
            if (!TryGetParentFolder(DataObjectType.Site, parent, out var siteObject))
                return;

            if (!TryGetParentFolder(DataObjectType.SiteCollection, siteObject, out var siteCollectionObject))
                return;

            // Each level gets its own key from ClassificationKeys.GetLevel, and its own group
            // collection: Servers, Shares or TopFolders.
            Update(item, siteCollectionObject.PageUrl, ClassificationKeys.GetLevel(DataObjectType.SiteCollection),
                dataClassificationGroup.Servers);
            Update(item, siteObject.PageUrl, ClassificationKeys.GetLevel(DataObjectType.Site), dataClassificationGroup.Shares);

            Update(item, url, ClassificationKeys.GetLevel(DataObjectType.List), dataClassificationGroup.TopFolders);
        }

        private bool TryGetParentFolder(DataObjectType type, DataClassificationObject folder,
            out DataClassificationObject result)
        {
            var searchCollection = ObjectsCache[type];
            // Scans the values for a PageId match instead of looking up the key, and takes the
            // first match.
            result = searchCollection.Values.FirstOrDefault(parent => folder.ParentPageId.Equals(parent.PageId));
            var ok = result != null;
            if (!ok)
                GetLogWriter().TraceError(string.Format(
                    ResourceStringDecoder.GetString(-211428805),
                    folder.ParentPageId, type, folder.PageId, SharePointDcObjectTypesQueryBuilder.ConvertTo(folder.RawType)));

            return ok;
        }

        /// <summary>
        /// Intentionally empty; the rollups go through the four-argument Update used above.
        /// </summary>
        public override void Update(DataClassificationObject dcObject)
        {
        }
    }
}
