// Part of Ellavan.DDC.SharePointOnlineCore, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;
using Ellavan.DDC.SharePointCore;
using Ellavan.DDC.SharePointCoreCommon;

namespace Ellavan.DDC.SharePointOnlineCore
{
    /// <summary>
    /// Matches SharePoint Online state-in-time data with the classification data (the SharePoint
    /// matcher's rules).
    /// </summary>
    public class SharePointOnlineStateInTimeDataMatcher : SharePointStateInTimeDataMatcher
    {
        public SharePointOnlineStateInTimeDataMatcher(DataDiscoveryConfiguration configuration, IDataClassificationDataReader dataClassificationDataReader,
            IDataClassificationWriter dataClassificationWriter, IObjectsCountByClasses objectsCountByClasses, IDiscoveryScanWriter discoveryScanWriter,
            IDataDiscoveryTableNamesAccessor tableNamesAccessor, IDataClassificationPageBatchReader pageBatchReader,
            IMonitoringPlanItemEqualityComparerFactory mpItemEqualityComparerFactory,
            IDataDiscoveryDataSourceSupportedProperties dataSourceSupportedProperties, ILogWriter logWriter,
            IDataObjectsRequirementsDescriptor dataObjectsRequirementsDescriptor, ISharePointStateInTimeSqlDataReader sitSqlDataReader)
            : base(configuration, dataClassificationDataReader, dataClassificationWriter, objectsCountByClasses, discoveryScanWriter,
                tableNamesAccessor, pageBatchReader, mpItemEqualityComparerFactory, dataSourceSupportedProperties, logWriter,
                dataObjectsRequirementsDescriptor, sitSqlDataReader)
        {
        }
    }
}
