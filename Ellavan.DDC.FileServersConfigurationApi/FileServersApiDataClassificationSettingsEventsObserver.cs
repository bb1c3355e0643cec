// Part of Ellavan.DDC.FileServersConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.FileServersConfigurationApi
{
    /// <summary>
    /// Follows the file servers API data source's settings and status changes (the common
    /// settings observer's rules).
    /// </summary>
    public class FileServersApiDataClassificationSettingsEventsObserver : DataClassificationSettingsEventsObserver
    {
        public FileServersApiDataClassificationSettingsEventsObserver(DataDiscoveryConfiguration configuration,
            IDataClassificationEventsObserver dataClassificationEventsObserver,
            IWorkerController workerController,
            IDataDiscoveryConfigurationReader configurationReader,
            IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> coreSettingsReader,
            IConfigurationSubscription sitStatusSubscription,
            IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
            ILogWriter logWriter)
            : base(configuration, dataClassificationEventsObserver, workerController, configurationReader, coreSettingsReader,
                sitStatusSubscription, supportedMonitoringPlanItemTypes, logWriter)
        {
        }
    }
}
