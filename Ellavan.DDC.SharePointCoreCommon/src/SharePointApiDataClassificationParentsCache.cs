using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DDC.SharePointCoreCommon
{
    /// <summary>
    /// The parents of the documents read from the SharePoint API (written from its callers:
    /// SharePointDataClassificationParentReader, 084's DataSourceProvider). A site collection's
    /// folder tree is loaded once (AddParentsTree); each added document then brings in every
    /// ancestor up the tree as one parent object, carrying the union of its documents' classes,
    /// until the cache is popped and cleared.
    /// </summary>
    public class SharePointApiDataClassificationParentsCache : IDisposable
    {
        private readonly IDcObjectTypesQueryBuilder _queryBuilder;
        private readonly ILogWriter _logWriter;
        private readonly Dictionary<Guid, SharePointSitParentObject> _tree = new Dictionary<Guid, SharePointSitParentObject>();
        private readonly Dictionary<Guid, SharePointDataClassificationObject> _parents = new Dictionary<Guid, SharePointDataClassificationObject>();

        public SharePointApiDataClassificationParentsCache(
            IDcObjectTypesQueryBuilder queryBuilder,
            IDataClassificationWriter dataClassificationWriter,
            SharePointApiDataFolderClassificationsReader folderClassificationsReader,
            ILogWriter logWriter)
        {
            _queryBuilder = queryBuilder;
            _logWriter = logWriter;
        }

        public void AddParentsTree(IEnumerable<SharePointSitParentObject> parentChildObjects)
        {
            foreach (var item in parentChildObjects)
            {
                _tree[item.ObjectGuid] = item;
            }
        }

        public void Add(IEnumerable<SharePointDataClassificationObject> documents)
        {
            foreach (var document in documents)
            {
                var parentGuid = document.ParentGuid;
                // The walk stops at the top of the loaded tree (or at a guid seen again).
                var visited = new HashSet<Guid>();
                while (parentGuid.HasValue && visited.Add(parentGuid.Value) && _tree.TryGetValue(parentGuid.Value, out var node))
                {
                    if (!_parents.TryGetValue(node.ObjectGuid, out var parent))
                    {
                        parent = new SharePointDataClassificationObject
                        {
                            ObjectId = node.ObjectGuid,
                            ParentGuid = node.ParentGuid,
                            SourcePageId = document.SourcePageId,
                            Type = Ellavan.DataClassification.DataObjectType.Folder,
                            RawType = _queryBuilder.ConvertStringTypeToDbRawType(node.ObjectType),
                            UploadStatus = document.UploadStatus
                        };
                        _parents.Add(node.ObjectGuid, parent);
                    }
                    parent.Classifications = parent.Classifications.Union(document.Classifications).ToList();
                    parentGuid = node.ParentGuid;
                }
                if (document.ParentGuid.HasValue && !_tree.ContainsKey(document.ParentGuid.Value))
                {
                    _logWriter.TraceWarning(string.Format("Parent {0} of object {1} is not in the site collection tree", document.ParentGuid, document.ObjectId));
                }
            }
        }

        public IEnumerable<DataClassificationObject> GetParentsCache()
        {
            return _parents.Values;
        }

        public void Clear()
        {
            _parents.Clear();
        }

        public void Dispose()
        {
            _parents.Clear();
            _tree.Clear();
        }
    }
}
