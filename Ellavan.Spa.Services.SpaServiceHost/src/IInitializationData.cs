// Written from its caller (Tasks/BackgroundTaskManager, which reads these members when it refreshes
// its resources) and its implementer (ServiceHostProxy.InitializationData): what the host's
// background task manager is initialized with, missing from the tree. It stands in the host's own
// namespace, so that the host's files that also import Ellavan.Spa.Sit.Host (whose
// IInitializationData they name in full) find this one first.
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.HostHealth;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Storage;
using Ellavan.Spa.Core.Configurations;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    internal interface IInitializationData
    {
        ILockPolicy UpdateConfigurationNodesLockPolicy { get; }
        IRootNode RootNode { get; }
        Func<IConfigServer> ConfigServerFactory { get; }
        Func<IConfigSubscriptionsMgr> SubscriptionsManagerFactory { get; }
        ILicenseManager LicenseManager { get; }
        IEventLogWriter EventLogWriter { get; }
        IStorageAccessor<HostHealthData> HealthDataAccessor { get; }
        ILockPolicy HealthDataProviderLock { get; }
        IHealthDataProvider HealthProvider { get; }
        IServicePingConfiguration TaskServicePingConfiguration { get; }
        IAccountsCacheNode AccountsCacheNode { get; }
        IDataPathResolver DataPathResolver { get; }
        IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager { get; }
        IHolder<IAuditArchiveRootNode> AuditArchiveRootNodeHolder { get; }
        IHolder<IConfigurationRootNode> ConfigurationRootNodeHolder { get; }
        IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> AuditArchiveRootNodeFactory { get; }
        IContextCreationPolicy<IConfigurationRootNode, IRootNode> ConfigurationRootNodeFactory { get; }
        IContextProvider<string, LogEventLevel> ContainerSitLogEventLevelProvider { get; }
        IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> ContainerItemsSitLogEventLevelsProvider { get; }
        IContextStorage<string, LogEventLevel> ContainerSitMailEventLevelStorage { get; }
    }
}
