/*
 * Resolves parent links for SharePoint classification objects and gathers them in a parents cache.
 * LoadSiteCollectionFolderHierarchy reads a site collection's tree from the state-in-time reader
 * and adds it to the cache. AddDocuments reads each object's parent, sets its ParentGuid and
 * caches the objects. PopAllCachedParents hands back what has been gathered and empties the cache.
 * Dispose disposes the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDataClassificationParentReader : IDataClassificationObjectParentReader, IDisposable
    {
        private readonly SharePointCommonDataDiscoveryTableNamesAccessor _accessor;
        private readonly ISharePointStateInTimeSqlDataReader             _stateInTimeSqlDataReader;
        private readonly IDcObjectTypesQueryBuilder                      _dcObjectTypesQueryBuilder;
        private readonly SharePointApiDataClassificationParentsCache     _sharePointApiDataClassificationParentsCache;
        private readonly ILogWriter                                      _logWriter;

        public SharePointDataClassificationParentReader(
            SharePointCommonDataDiscoveryTableNamesAccessor accessor,
            ISharePointStateInTimeSqlDataReader stateInTimeSqlDataReader,
            IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder,
            SharePointApiDataClassificationParentsCache sharePointApiDataClassificationParentsCache,
            ILogWriter logWriter)
        {
            _accessor                                    = accessor;
            _stateInTimeSqlDataReader                    = stateInTimeSqlDataReader;
            _dcObjectTypesQueryBuilder                   = dcObjectTypesQueryBuilder;
            _sharePointApiDataClassificationParentsCache = sharePointApiDataClassificationParentsCache;
            _logWriter                                   = logWriter;
        }

        public SharePointCommonDataDiscoveryTableNamesAccessor Accessor
        {
            get
            {
                return _accessor;
            }
        }

        public ISharePointStateInTimeSqlDataReader StateInTimeSqlDataReader
        {
            get
            {
                return _stateInTimeSqlDataReader;
            }
        }

        public IDcObjectTypesQueryBuilder DcObjectTypesQueryBuilder
        {
            get
            {
                return _dcObjectTypesQueryBuilder;
            }
        }

        public SharePointApiDataClassificationParentsCache ParentsCache
        {
            get
            {
                return _sharePointApiDataClassificationParentsCache;
            }
        }

        public ILogWriter LogWriter
        {
            get
            {
                return _logWriter;
            }
        }

        /// <summary>
        /// The RawType of the site collection object is converted to its database form before the
        /// tree is read.
        /// </summary>
        public void LoadSiteCollectionFolderHierarchy(DataClassificationObject siteCollectionObject)
        {
            var siteCollectionDataClassificationObject = GetSharePointDataClassificationObject(siteCollectionObject);

            IList<SharePointSitParentObject> siteParentChildObjects =
               _stateInTimeSqlDataReader.ReadSiteCollectionHierarchyTree(siteCollectionDataClassificationObject);

            _sharePointApiDataClassificationParentsCache.AddParentsTree(siteParentChildObjects);
        }

        /// <summary>
        /// Parents are read in one call for the whole batch, and each object's ParentGuid is set
        /// before it goes into the cache.
        /// </summary>
        public void AddDocuments(IEnumerable<DataClassificationObject> dataClassificationObjects)
        {
            IEnumerable<SharePointDataClassificationObject> sharePointDataClassificationObjects = dataClassificationObjects.Select(GetSharePointDataClassificationObject);
            IList<SharePointParentDependencyObject>         sharePointParentDependencies        = _stateInTimeSqlDataReader.ReadParentByObject(sharePointDataClassificationObjects);
            SetParentIdentifier(sharePointParentDependencies, sharePointDataClassificationObjects);
            ParentsCache.Add(sharePointDataClassificationObjects);
        }

        public HashSet<DataClassificationObject> PopAllCachedParents()
        {
            // The cache contents are copied into a new set before Clear, so the returned set stays
            // filled. Equal objects collapse into one entry.
            HashSet<DataClassificationObject> parents = new HashSet<DataClassificationObject>(ParentsCache.GetParentsCache());
            ParentsCache.Clear();
            return parents;
        }

        /// <summary>
        /// Changes the passed object in place: its RawType is overwritten with the database raw
        /// type, and the same instance is returned.
        /// </summary>
        private SharePointDataClassificationObject GetSharePointDataClassificationObject(DataClassificationObject dataClassificationObject)
        {
            var spDataClassificationObject = dataClassificationObject as SharePointDataClassificationObject;

            spDataClassificationObject.RawType = DcObjectTypesQueryBuilder.ConvertRawTypeToDbRawType(spDataClassificationObject.RawType);
            return spDataClassificationObject;
        }

        private void SetParentIdentifier(IList<SharePointParentDependencyObject> sharePointParentDependencies, IEnumerable<SharePointDataClassificationObject> dataClassificationObjects)
        {
            // ToDictionary throws if two dependencies share an ObjectGuid.
            Dictionary<Guid, SharePointParentDependencyObject> parentDependencyObjects = sharePointParentDependencies.ToDictionary(dependency => dependency.ObjectGuid);
            foreach (SharePointDataClassificationObject dataClassificationObject in dataClassificationObjects)
            {
                // Each object needs an ObjectId and a matching dependency. Otherwise
                // Nullable.Value or the dictionary lookup throws.
                dataClassificationObject.ParentGuid = parentDependencyObjects[dataClassificationObject.ObjectId.Value].ParentGuid;
            }
        }

        public void Dispose()
        {
            ParentsCache.Dispose();
        }
    }
}
