// Part of Ellavan.DDC.SharePointCoreApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;
using Ellavan.DDC.SharePointCoreCommon;

namespace Ellavan.DDC.SharePointCoreApi
{
    /// <summary>
    /// Writes the SharePoint API data into the classification database (the common SharePoint writer's
    /// rules). Its data source kind is that of on-premises SharePoint (13, 085), chosen here: the
    /// tree holds no other.
    /// </summary>
    public class SharePointApiDataClassificationSqlDataWriter : SharePointCommonDataClassificationSqlDataWriter
    {
        private static readonly int DataSourceKind = 13;

        public SharePointApiDataClassificationSqlDataWriter(DataDiscoveryConfiguration configuration,
            IDataClassificationDatabaseCreator dcDatabaseCreator, IObjectsCountByClasses objectsCountByClasses,
            IDiscoveryScanWriter discoveryScanWriter, SharePointCommonDataDiscoveryTableNamesAccessor tableNamesAccessor,
            Guid supportedDataSourceType, IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
            IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder,
            IObjectsCountByClassesDataWriter objectsCountByClassesDataWriter, ILogWriter logWriter)
            : base(configuration, dcDatabaseCreator, objectsCountByClasses, discoveryScanWriter, tableNamesAccessor,
                supportedDataSourceType, supportedMonitoringPlanItemTypes, dcObjectTypesQueryBuilder,
                objectsCountByClassesDataWriter, logWriter, DataSourceKind)
        {
        }
    }
}
