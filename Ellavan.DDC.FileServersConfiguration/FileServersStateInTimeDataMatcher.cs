// Part of Ellavan.DDC.FileServersConfiguration, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.FileServersConfiguration
{
    /// <summary>
    /// Matches the file servers state-in-time data with the classification data (the base
    /// matcher's rules).
    /// </summary>
    public class FileServersStateInTimeDataMatcher : StateInTimeDataMatcher
    {
        public FileServersStateInTimeDataMatcher(DataDiscoveryConfiguration configuration,
            IDataClassificationDataReader dataClassificationDataReader,
            IDataClassificationWriter dataClassificationWriter,
            IObjectsCountByClasses objectsCountByClasses,
            IDiscoveryScanWriter discoveryScanWriter,
            IDataDiscoveryTableNamesAccessor tableNamesAccessor,
            IDataClassificationPageBatchReader pageBatchReader,
            IMonitoringPlanItemEqualityComparerFactory mpItemEqualityComparerFactory,
            IDataDiscoveryDataSourceSupportedProperties dataSourceSupportedProperties,
            ILogWriter logWriter,
            IDataObjectsRequirementsDescriptor dataObjectsRequirementsDescriptor)
            : base(configuration, dataClassificationDataReader, dataClassificationWriter, objectsCountByClasses,
                discoveryScanWriter, tableNamesAccessor, pageBatchReader, mpItemEqualityComparerFactory,
                dataSourceSupportedProperties, logWriter, dataObjectsRequirementsDescriptor)
        {
        }
    }
}
