// Part of Ellavan.DDC.SharePointOnlineCore, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;
using Ellavan.DDC.SharePointCore;

namespace Ellavan.DDC.SharePointOnlineCore
{
    /// <summary>
    /// Runs the SharePoint Online data source's scans and uploads on configuration events (SharePointDataClassificationEventsObserver's rules).
    /// </summary>
    public class SharePointOnlineDataClassificationEventsObserver : SharePointDataClassificationEventsObserver
    {
        public SharePointOnlineDataClassificationEventsObserver(DataDiscoveryConfiguration configuration,
            IStateInTimeDataMatcher stateInTimeDataMatcher, IDataClassificationStatusReader statusReader,
            IDataClassificationStatusWriter statusWriter, IWorkerController workerController,
            IMemoryManagement memoryManagement, ISitStatusReader sitStatusReader,
            IDataClassificationVersionValidator versionValidator, IDataDiscoveryDataSourceSupportedProperties supportedProperties,
            ILogWriter logWriter, IThrottlingCommonEventLogger eventLogger)
            : base(configuration, stateInTimeDataMatcher, statusReader, statusWriter, workerController, memoryManagement,
                sitStatusReader, versionValidator, supportedProperties, logWriter, eventLogger)
        {
        }
    }
}
