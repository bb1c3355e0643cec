/*
 * Gathers in one object the dependencies needed by both the container's background task manager
 * and the shared container task manager, by implementing both parameter interfaces. Most members
 * are settable properties filled in by whoever builds the object. IsForTeams is fixed to false.
 * The statistics manager is the same interface type that the collect-usage-statistics Arguments
 * carries.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.RiskAssessmentService;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Storage;
using Ellavan.Spa.Services.Interfaces;
using CommonConfiguration = Ellavan.Spa.Common.Sit.Config.CommonConfiguration;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Sit.CollectUsageStatistics;
using Ellavan.Spa.Sit.Container.SitServiceManager;

namespace Ellavan.Spa.Sit.Container
{
    internal class Parameters : BackgroundTaskManager.IParameters, Common.Sit.Task.Container.ContainerTaskManager.IParameters
    {
        public IProductInfo ProductInfo { get; set; }
        public ICommonStatus CommonStatus { get; set; }
        public ICommonStatus AicCommonStatus { get; }
        public IDatabaseFacade DatabaseFacade { get; set; }
        public CollectionDataStorage CollectionDataStorage { get; set; }
        /// <summary>
        /// This has the same provider type that the collect-usage-statistics Arguments base
        /// constructor receives next to the container configuration provider.
        /// </summary>
        public IProvider<CommonConfiguration> CommonConfigurationProvider { get; set; }
        public IProvider<ContainerConfiguration> ContainerConfigurationProvider { get; set; }
        public IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>>
            ContainersRefreshableProvider { get; }
        public IStorage<CollectionData> LastCollectionDataStorage { get; set; }
        public IProvider<IContainerSessions> RemoteSessionsProvider { get; set; }
        public ZeroSessionSnapshotsSynchronizer ZeroSessionSnapshotsSynchronizer { get; set; }
        public IProvider<IContainerSessionsExtended> LocalSessionsProvider { get; set; }
        /// <summary>
        /// There is no setter, so every instance reports the non-Teams case to both task managers.
        /// </summary>
        public bool IsForTeams => false;
        public AicSessionSnapshotsSynchronizer AicSessionSnapshotsSynchronizer { get; }
        public IProvider<IContainerSessionsExtended> SitLocalSessionsProvider { get; set; }
        public RaServiceProxyController RiskAssessmentServiceProxyController { get; set; }
        /// <summary>
        /// The host configuration manager and the state-in-time factory below are keyed by
        /// HostItemKey. That is the key type carried by the SitServiceManager event args.
        /// </summary>
        public IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager { get; set; }
        public IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> StateInTimeServiceFactory { get; set; }
        public IRefreshableProvider<bool> IsRiskAssessmentEnabledProvider { get; set; }
        /// <summary>
        /// This is the manager that collect-usage-statistics Arguments exposes to the container
        /// task, which updates its item keys and then collects.
        /// </summary>
        public ICollectStatisticsManager CollectStatisticsManager { get; set; }
    }
}
