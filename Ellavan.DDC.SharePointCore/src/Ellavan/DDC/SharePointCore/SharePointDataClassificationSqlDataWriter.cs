/*
 * Writes SharePoint data classification results by handing the work to short-lived helpers built
 * around the writer's shared configuration, connection, cancellation source and logger.
 * Hidden-state updates go to SharePointHiddenStateUpdater. Nested category updates go to an
 * updater that collects each changed folder's cached object and walks up its parent chain through
 * the folder classifications reader. It then updates categories for every collected object,
 * highest database raw type first. A small factory maps monitoring plan item types to their
 * mapping comparers, and only the SharePoint farm type is registered.
 */
namespace Ellavan.DDC.SharePointCore
{
  using System;
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using System.Linq;
  using CommonAPI.Common;
  using CommonAPI.Interfaces;
  using DataClassification;
  using DataClassification.Core;
  using DataClassification.Interfaces;
  using DDC.SharePointConfiguration;
  using DDC.SharePointCoreCommon;
  using DataObjectType = Ellavan.DDC.SharePointCoreCommon.DataObjectType;
  using SharePointCommonDataClassificationSqlDataWriter = Ellavan.DDC.SharePointCoreCommon.SharePointCommonDataClassificationSqlDataWriter;
  using SharePointCommonDataDiscoveryTableNamesAccessor = Ellavan.DDC.SharePointCoreCommon.SharePointCommonDataDiscoveryTableNamesAccessor;
  using SharePointDataFolderClassificationsReader = Ellavan.DDC.SharePointCoreCommon.SharePointDataFolderClassificationsReader;

  public class SharePointDataClassificationSqlDataWriter : SharePointCommonDataClassificationSqlDataWriter
  {
    /// <summary>
    /// Passed to the base constructor as its last argument; the base class decides what the value
    /// selects.
    /// </summary>
    private readonly static int DataSourceKind = 13;

    /// <summary>
    /// Shared with each nested categories updater created in UpdateNestedCategories, which reads
    /// its object caches.
    /// </summary>
    private readonly SharePointDataFolderClassificationsReader objectsCacheReader;

    public SharePointDataClassificationSqlDataWriter(DataDiscoveryConfiguration configuration,
      IDataClassificationDatabaseCreator dcDatabaseCreator, IObjectsCountByClasses objectsCountByClasses,
      IDiscoveryScanWriter discoveryScanWriter, SharePointCommonDataDiscoveryTableNamesAccessor tableNamesAccessor,
      Guid supportedDataSourceType, IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
      IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder,
      IObjectsCountByClassesDataWriter objectsCountByClassesDataWriter, ILogWriter logWriter,
      SharePointDataFolderClassificationsReader objectsCacheReader) : base(configuration, dcDatabaseCreator,
      objectsCountByClasses, discoveryScanWriter, tableNamesAccessor, supportedDataSourceType,
      supportedMonitoringPlanItemTypes, dcObjectTypesQueryBuilder, objectsCountByClassesDataWriter, logWriter, DataSourceKind)
    {
      this.objectsCacheReader = objectsCacheReader;
    }

    protected SharePointDataFolderClassificationsReader ObjectsCacheReader => objectsCacheReader;

    public override void Update(HashSet<DataClassificationPathCache> newDataObjects)
    {
      // A new updater is built on every call over the same connection and cancellation source, so
      // no updater state carries over between calls.
      new SharePointHiddenStateUpdater(Configuration, CancellationSource, Connection,
          TableNamesAccessor, LogWriter, DcObjectTypesQueryBuilder).Update(newDataObjects);
    }

    public override void UpdateToDelete(HashSet<DataClassificationPathCache> newDataObjects)
    {
      new SharePointHiddenStateUpdater(Configuration, CancellationSource, Connection,
          TableNamesAccessor, LogWriter, DcObjectTypesQueryBuilder).UpdateToDelete(newDataObjects);
    }

    public override void UpdateNestedCategories(HashSet<DataClassificationPathCache> newDataObjects)
    {
      new Ellavan.DDC.SharePointCore.SharePointDataDiscoveryNestedCategoriesUpdater(Configuration, CancellationSource,
        Connection, LogWriter, ObjectsCacheReader, DcObjectTypesQueryBuilder).Update(newDataObjects);
    }
  }

  public class SharePointDataDiscoveryNestedCategoriesUpdater : DataDiscoveryNestedCategoriesUpdater
  {
    private readonly SharePointDataFolderClassificationsReader objectsCacheReader;
    private readonly IDcObjectTypesQueryBuilder queryBuilder;

    public SharePointDataDiscoveryNestedCategoriesUpdater(DataDiscoveryConfiguration configuration,
      ICancellationSource cancellationSource, SqlConnection connection, ILogWriter logWriter,
      SharePointDataFolderClassificationsReader objectsCacheReader, IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder)
        : base(configuration, cancellationSource, connection, logWriter, BuildKey.__n1be72c85089e22e1c751dc98[0], BuildKey.__n1be72c85089e22e1c751dc98[1])
    {
      this.objectsCacheReader = objectsCacheReader;
      queryBuilder = dcObjectTypesQueryBuilder;
    }

    private SharePointDataFolderClassificationsReader ObjectsCacheReader => objectsCacheReader;
    private IDcObjectTypesQueryBuilder QueryBuilder => queryBuilder;

    public override void Update(HashSet<DataClassificationPathCache> dataObjects)
    {
      // Collects parent page ids that the ancestor walk could not find in the parent cache.
      HashSet<int> nonExistableIds = new HashSet<int>();

      HashSet<DataClassificationObject> dataClassesObjects;

      // Objects the comparer treats as equal are kept once, so an ancestor shared by several
      // changed items is updated only one time.
      dataClassesObjects = new HashSet<DataClassificationObject>(new DataObjectPathTypeEqualityComparer());

      foreach (DataClassificationPathCache dataClassificationPathCache in dataObjects)
      {
        DataObjectType objectType = SharePointDcObjectTypesQueryBuilder.ConvertTo(dataClassificationPathCache.RawType);

        // Only containers (Folder) are looked up in the cache, and that lookup throws if the
        // page id is missing. The parents of other objects are still walked.
        if (dataClassificationPathCache.Type == Ellavan.DataClassification.DataObjectType.Folder)
        {
          DataClassificationObject current = ObjectsCacheReader.ObjectsCache[objectType][dataClassificationPathCache.PageId];

          dataClassesObjects.Add(current);
        }

        // Taxonomy terms get no ancestor walk; every other type, folder or not, has its parents
        // added.
        if (objectType != DataObjectType.TaxonomyTerm)
        {
          AddParentDataClassesObjects(dataClassificationPathCache.RawType,
            dataClassificationPathCache.ParentPageId, dataClassesObjects, nonExistableIds);
        }
      }

      // Sorts by the database raw type each object's RawType maps to, largest first. Objects with
      // equal database types keep the set's enumeration order, which a HashSet does not fix.
      IOrderedEnumerable<DataClassificationObject> orderedDcObjects = dataClassesObjects.OrderByDescending(x => DbRawType(x));
      using (new TimeDiagnostic(LogWriter, null))
      {
        foreach (DataClassificationObject folderObject in orderedDcObjects)
        {
          // Each object is converted to its SharePoint path form with the query builder before its
          // categories are updated.
          UpdateCategories(SharePointDcObjectPathTypeConvertor.ConvertTo(QueryBuilder, folderObject));
        }
      }
    }

    /// <summary>
    /// Climbs from parentPageId toward the root, adding each cached parent and then going on with
    /// that parent's own type and parent id. Example: starting at id 5, if the cache for the type
    /// holds 5 with ParentPageId 3 but has no entry for 3, object 5 is added, id 3 is logged and
    /// recorded, and the walk stops.
    /// </summary>
    private void AddParentDataClassesObjects(int dcObjectType, int parentPageId, HashSet<DataClassificationObject> dataClassesObjects,
      HashSet<int> nonExistableIds)
    {
      while (true)
      {
        DataObjectType objectType = SharePointDcObjectTypesQueryBuilder.ConvertTo(dcObjectType);

        // Reaching a taxonomy term type ends the walk without a warning.
        if (objectType == DataObjectType.TaxonomyTerm)
        {
          return;
        }

        // The cache is picked by object type, so the type is worked out again on every step.
        Dictionary<int, DataClassificationObject> parentObjectsCache = ObjectsCacheReader.ParentObjectsCache(objectType);

        if (!parentObjectsCache.ContainsKey(parentPageId))
        {
          LogWriter.TraceWarning(string.Format(BuildKey.__n1be72c85089e22e1c751dc98[2], parentPageId));
          nonExistableIds.Add(parentPageId);
          break;
        }

        DataClassificationObject parentObject = parentObjectsCache[parentPageId];
        dataClassesObjects.Add(parentObject);

        dcObjectType = parentObject.RawType;
        parentPageId = parentObject.ParentPageId;
      }
    }

    private int DbRawType(DataClassificationObject dataObject) => QueryBuilder.ConvertRawTypeToDbRawType(dataObject.RawType);
  }

  public class SharePointMonitoringPlanItemEqualityComparerFactory : IMonitoringPlanItemEqualityComparerFactory
  {
    private readonly static Dictionary<string, IMonitoringPlanItemsMappingEqualityComparer> Comparers = new Dictionary<string, IMonitoringPlanItemsMappingEqualityComparer>
    {
      {SpConfigStorePaths.ScopeItemSharePointFarmType, new SharePointItemMappingSourceEqualityComparer()}
    };

    /// <summary>
    /// Looks the type up by exact key; any item type other than the SharePoint farm type raises
    /// KeyNotFoundException.
    /// </summary>
    public IMonitoringPlanItemsMappingEqualityComparer EqualityComparer(string itemType) => Comparers[itemType];
  }
}
