/*
 * Works out which parent records must be loaded into the folder-classification cache before
 * objects can be inserted, and reports whether an object's parent is already cached.
 * ReadCacheRequirements runs three passes over CacheDataObjects, and each pass climbs a fixed
 * number of parent levels: three from File objects, two from List-typed objects and one from
 * Site-typed objects. Each level goes through getParentsOnRequirement. It skips objects whose
 * parent is already cached, reads the missing parents from the SQL reader in batches and writes
 * them into the cache reader. That cache reader is the shared state that later levels and
 * ReadyForInsert consult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDataObjectsRequirementsDescriptor : DataObjectsRequirementsDescriptor
    {
        private readonly SharePointDataFolderClassificationsReader _objectsCacheReader;
        private readonly IDataClassificationDataReader _sqlDataReader;
        private readonly DataDiscoveryConfiguration _configuration;
        private readonly ILogWriter _logWriter;

        public SharePointDataObjectsRequirementsDescriptor(
            SharePointDataFolderClassificationsReader objectsCacheReader,
            IDataClassificationDataReader sqlDataReader,
            DataDiscoveryConfiguration configuration,
            ILogWriter logWriter)
        {
            this._objectsCacheReader = objectsCacheReader;
            this._sqlDataReader = sqlDataReader;
            this._configuration = configuration;
            this._logWriter = logWriter;
        }

        private SharePointDataFolderClassificationsReader objectsCacheReader()
        {
            return this._objectsCacheReader;
        }

        private IDataClassificationDataReader sqlDataReader()
        {
            return this._sqlDataReader;
        }

        private DataDiscoveryConfiguration configuration()
        {
            return this._configuration;
        }

        private ILogWriter logWriter()
        {
            return this._logWriter;
        }

        /// <summary>
        /// True when the parent page id is in the cache kept for the type converted from the
        /// object's own RawType; a type that converts to SiteCollection always passes without a
        /// lookup.
        /// </summary>
        public override bool ReadyForInsert(DataClassificationObject dataObject)
        {
            return this.isParentObjectExistInCache(dataObject.RawType, dataObject.ParentPageId);
        }

        /// <summary>
        /// The passes run in this order, and each one starts again from the full CacheDataObjects
        /// set. Parents loaded by an earlier pass that the cache then reports are not read again.
        /// </summary>
        public override void ReadCacheRequirements()
        {
            this.setSiteCollectionParents();
            this.setSiteParents();
            this.setListParents();
        }

        private void setSiteCollectionParents()
        {
            // Keeps only objects whose Type is File. Each call's result feeds the next, so
            // parents, then grandparents, then their parents are loaded. If a level returns
            // nothing, the following levels do nothing.
            var requiredParentObjects
                = new HashSet<DataClassificationObject>(this.CacheDataObjects);
            requiredParentObjects.RemoveWhere(
                dataObject => dataObject.Type != Ellavan.DataClassification.DataObjectType.File);
            var parents = this.getParentsOnRequirement(requiredParentObjects);
            var grandParents = this.getParentsOnRequirement(parents);
            this.getParentsOnRequirement(grandParents);
        }

        private void setSiteParents()
        {
            // Same climb from objects whose raw type converts to List, but only two levels deep.
            var requiredParentObjects
                = new HashSet<DataClassificationObject>(this.CacheDataObjects);
            requiredParentObjects.RemoveWhere(
                dataObject =>
                    SharePointDcObjectTypesQueryBuilder.ConvertTo(dataObject.RawType) !=
                    DataObjectType.List);
            var parents = this.getParentsOnRequirement(requiredParentObjects);
            this.getParentsOnRequirement(parents);
        }

        private void setListParents()
        {
            var requiredParentObjects
                = new HashSet<DataClassificationObject>(this.CacheDataObjects);
            requiredParentObjects.RemoveWhere(
                dataObject =>
                    SharePointDcObjectTypesQueryBuilder.ConvertTo(dataObject.RawType) !=
                    DataObjectType.Site);
            this.getParentsOnRequirement(requiredParentObjects);
        }

        private bool isParentObjectExistInCache(int parentRawType, int parentPageId)
        {
            var parentObjectType = SharePointDcObjectTypesQueryBuilder.ConvertTo(parentRawType);
            {
                if (parentObjectType == DataObjectType.SiteCollection)
                {
                    return true;
                }

                return this.objectsCacheReader().ParentObjectsCache(parentObjectType)
                    .ContainsKey(parentPageId);
            }
        }

        /// <summary>
        /// Returns only parents read in this call. Objects whose parent was already cached add
        /// nothing, so the next level climbs only from freshly read parents. Empty input yields an
        /// empty list.
        /// </summary>
        private IEnumerable<DataClassificationObject> getParentsOnRequirement(
            IEnumerable<DataClassificationObject> readyToMatch)
        {
            List<DataClassificationObject> retrived;
            readyToMatch = readyToMatch.ToList();
            // The set drops duplicates under the object type's equality, and then drops every
            // object whose parent is already cached, so only misses are queried.
            var exceptRetrieved =
                new HashSet<DataClassificationObject>(readyToMatch.ToList());
            exceptRetrieved.RemoveWhere(this.isParentObjectExistInCache);
            retrived = new List<DataClassificationObject>();
            // Each batch produced for the CacheBatch setting makes one timed and logged Read call
            // by parent page id.
            foreach (var batch in BatchSequence.Batch(exceptRetrieved,
                         this.configuration().CoreConfiguration.MatchingSettings.CacheBatch))
            {
                using (var td = new TimeDiagnostic(this.logWriter()))
                {
                    var cacheObjectsPath = batch.ToArray();
                    this.logWriter().TraceInformation("Reading cache objects: {0}",
                        cacheObjectsPath.Count());
                    retrived.AddRange(
                        this.sqlDataReader().Read(cacheObjectsPath.Select(o => o.ParentPageId)));
                    // This walks the whole accumulated list, so parents read in earlier batches
                    // are passed to UpdateObjectsCache again.
                    foreach (var retrivedObj in retrived)
                    {
                        this.objectsCacheReader().UpdateObjectsCache(retrivedObj);
                    }
                }
            }

            return retrived;
        }

        private bool isParentObjectExistInCache(DataClassificationObject dataObject)
        {
            return this.isParentObjectExistInCache(dataObject.RawType, dataObject.ParentPageId);
        }
    }
}
