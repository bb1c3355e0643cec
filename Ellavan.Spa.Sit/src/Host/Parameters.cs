/*
 * Bundles the host-wide services, configuration and session providers, factories, lock policy and
 * display callback that host tasks need, behind read-only properties. The constructor null-checks
 * every dependency except the data storage lock policy and throws with a resource message on null,
 * so a built instance holds no null except possibly that policy. It also replaces the
 * four-argument task manager factory with a two-argument wrapper that binds this instance and the
 * service cancellation token. Managers are therefore built from a container id and a database
 * facade alone.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Deprecated;
// The Deprecated adapter of the same name is visible here too; the configuration class is meant.
using ContainerConfiguration = Ellavan.Spa.Common.Sit.Config.ContainerConfiguration;
using Ellavan.Spa.Common.Sit.RiskAssessmentService;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;
using CommonConfiguration = Ellavan.Spa.Common.Sit.Config.CommonConfiguration;

namespace Ellavan.Spa.Sit.Host
{
    /// <summary>
    /// Every field is readonly and each property only returns its field, so what an instance refers
    /// to never changes after construction.
    /// </summary>
    internal class Parameters
    {
        private readonly IProductInfo _productInfo;
        private readonly ICommonStatus _commonStatus;
        private readonly ILicenseManager _licenseManager;
        private readonly ImpersonationCache _impersonationCache;
        private readonly ZeroSessionSnapshotsSynchronizer _zeroSessionSnapshotsSynchronizer;
        private readonly DataSetWriterConfigurationFactory _dataSetWriterConfigurationFactory;
        /// <summary>
        /// The provider object itself is stored, not a configuration read from it, so every task
        /// given this Parameters works with the same provider.
        /// </summary>
        private readonly IRefreshableProvider<CommonConfiguration> _commonConfigurationProvider;
        private readonly IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>>  _containersConfigurationProvider;
        private readonly IProvider<StateInTimeUIManagerFacade> _stateInTimeUIManagerFacadeProvider;
        private readonly IRefreshableProvider<ICollectorSessionsExtended> _localSessionsProvider;
        private readonly IRefreshableProvider<ICollectorSessions> _remoteSessionsProvider;
        private readonly PersistentDictionary<Guid, CollectionData> _collectionDataPersistentDictionary;
        /// <summary>
        /// Holds the wrapper built in the constructor, not the factory passed in; its signature
        /// lacks the Parameters and token arguments that the wrapper fills in.
        /// </summary>
        private readonly Func<Guid, IDatabaseFacade, IContainerBackgroundTaskManager> _containerBackgroundTaskManagerFactory;
        private readonly IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> _hostConfigurationManager;
        private readonly IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> _stateInTimeServiceFactory;
        private readonly IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> _statisticsCollectorServiceFactory;
        private readonly RaServiceProxyController _raServiceProxyController;
        private readonly Func<Guid, IDatabaseFacade> _databaseFacadeFactory;
        private readonly IContextLockPolicy<Guid> _dataStorageLockPolicy;
        private readonly Action _updateDisplayState;
        
        /// <summary>
        /// The parameter order differs from the assignment order below. That order has no effect,
        /// since each step only checks and stores its own argument.
        /// </summary>
        public Parameters(IProductInfo productInfo, ILicenseManager licenseManager, ICommonStatus commonStatus,
            ImpersonationCache impersonationCache,
            ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer,
            DataSetWriterConfigurationFactory dataSetWriterConfigurationFactory,
            IRefreshableProvider<CommonConfiguration> commonConfigurationProvider,
            IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containersConfigurationProvider,
            IProvider<StateInTimeUIManagerFacade> stateInTimeUIManagerFacadeProvider,
            IRefreshableProvider<ICollectorSessionsExtended> localSessionsProvider,
            IRefreshableProvider<ICollectorSessions> remoteSessionsProvider,
            PersistentDictionary<Guid, CollectionData> collectionDataPersistentDictionary,
            IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
            IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> stateInTimeServiceFactory,
            IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> statisticsCollectorServiceFactory,
            Func<Guid, IDatabaseFacade, Parameters, CancellationToken, IContainerBackgroundTaskManager> containerBackgroundTaskManagerFactory,
            RaServiceProxyController raServiceProxyController,
            Func<Guid, IDatabaseFacade> databaseFacadeFactory,
            IContextLockPolicy<Guid> dataStorageLockPolicy,
            Action updateDisplayState, CancellationToken serviceCancellationToken)
        {
            // Throw.IfNullElseReturn returns its first argument when it is non-null and otherwise
            // throws with the resource message, so each field set this way is non-null after
            // construction.
            _productInfo = Throw.IfNullElseReturn(productInfo, StringResources.Get(-843021430));
            _commonStatus = Throw.IfNullElseReturn(commonStatus, StringResources.Get(-843020499));
            _impersonationCache = Throw.IfNullElseReturn(impersonationCache, StringResources.Get(-843021829));
            _zeroSessionSnapshotsSynchronizer = Throw.IfNullElseReturn(zeroSessionSnapshotsSynchronizer, StringResources.Get(-843021353));
            _dataSetWriterConfigurationFactory = Throw.IfNullElseReturn(dataSetWriterConfigurationFactory, StringResources.Get(-843020518));
            _commonConfigurationProvider = Throw.IfNullElseReturn(commonConfigurationProvider, StringResources.Get(-843020302));
            _containersConfigurationProvider = Throw.IfNullElseReturn(containersConfigurationProvider, StringResources.Get(-843020336));
            _stateInTimeUIManagerFacadeProvider = Throw.IfNullElseReturn(stateInTimeUIManagerFacadeProvider, StringResources.Get(-843020373));
            _localSessionsProvider = Throw.IfNullElseReturn(localSessionsProvider, StringResources.Get(-843020414));
            _remoteSessionsProvider = Throw.IfNullElseReturn(remoteSessionsProvider, StringResources.Get(-843020698));
            _collectionDataPersistentDictionary = Throw.IfNullElseReturn(collectionDataPersistentDictionary, StringResources.Get(-843021892));
            _hostConfigurationManager = Throw.IfNullElseReturn(hostConfigurationManager, StringResources.Get(-843020727));
            _stateInTimeServiceFactory = Throw.IfNullElseReturn(stateInTimeServiceFactory, StringResources.Get(-843020758));
            _statisticsCollectorServiceFactory = Throw.IfNullElseReturn(statisticsCollectorServiceFactory, StringResources.Get(-843010607));
            _raServiceProxyController = Throw.IfNullElseReturn(raServiceProxyController, StringResources.Get(-843020790));
            _licenseManager = Throw.IfNullElseReturn(licenseManager, StringResources.Get(-843020577));
            // Checked with Throw.IfNull because the argument itself is never stored; only the
            // closure below, which calls it, is stored.
            Throw.IfNull(containerBackgroundTaskManagerFactory, StringResources.Get(-843020598));
            _databaseFacadeFactory = Throw.IfNullElseReturn(databaseFacadeFactory, StringResources.Get(-843020642));
            // The lambda captures this and serviceCancellationToken, so every manager it builds
            // receives this Parameters and the service-wide token. The field is reachable only
            // through ContainerBackgroundTaskManagerFactory once construction has returned, so a
            // manager never sees a partly assigned instance. Example:
            // ContainerBackgroundTaskManagerFactory(id, facade) calls
            // containerBackgroundTaskManagerFactory(id, facade, this, serviceCancellationToken).
            _containerBackgroundTaskManagerFactory = (containerId, databaseFacade) => containerBackgroundTaskManagerFactory(containerId, databaseFacade, this, serviceCancellationToken);
            // Stored without a null check, unlike every other dependency.
            _dataStorageLockPolicy = dataStorageLockPolicy;
            _updateDisplayState = Throw.IfNullElseReturn(updateDisplayState, StringResources.Get(-843020670));
        }

        public IProductInfo ProductInfo => _productInfo;

        public ICommonStatus CommonStatus => _commonStatus;

        public ILicenseManager LicenseManager => _licenseManager;

        public ImpersonationCache ImpersonationCache => _impersonationCache;

        public ZeroSessionSnapshotsSynchronizer ZeroSessionSnapshotsSynchronizer => _zeroSessionSnapshotsSynchronizer;

        public DataSetWriterConfigurationFactory DataSetWriterConfigurationFactory => _dataSetWriterConfigurationFactory;

        public IRefreshableProvider<CommonConfiguration> CommonConfigurationProvider => _commonConfigurationProvider;

        public IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> ContainersConfigurationProvider => _containersConfigurationProvider;

        public IProvider<StateInTimeUIManagerFacade> StateInTimeUIManagerFacadeProvider => _stateInTimeUIManagerFacadeProvider;

        public IRefreshableProvider<ICollectorSessionsExtended> LocalSessionsProvider => _localSessionsProvider;

        public IRefreshableProvider<ICollectorSessions> RemoteSessionsProvider => _remoteSessionsProvider;

        public PersistentDictionary<Guid, CollectionData> CollectionDataPersistentDictionary => _collectionDataPersistentDictionary;

        /// <summary>
        /// Returns the wrapper, so callers pass only a container id and a database facade; each
        /// call is forwarded to the factory given to the constructor.
        /// </summary>
        public Func<Guid, IDatabaseFacade, IContainerBackgroundTaskManager> ContainerBackgroundTaskManagerFactory => _containerBackgroundTaskManagerFactory;

        public IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager => _hostConfigurationManager;

        public IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> StateInTimeServiceFactory => _stateInTimeServiceFactory;

        public IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> StatisticsCollectorServiceFactory => _statisticsCollectorServiceFactory;

        /// <summary>
        /// Exposes the stored RaServiceProxyController under a longer name.
        /// </summary>
        public RaServiceProxyController RiskAssessmentServiceProxyController => _raServiceProxyController;

        public Func<Guid, IDatabaseFacade> DatabaseFacadeFactory => _databaseFacadeFactory;

        /// <summary>
        /// May return null when the constructor received null.
        /// </summary>
        public IContextLockPolicy<Guid> DataStorageLockPolicy => _dataStorageLockPolicy;

        /// <summary>
        /// Parameters stores this callback but never invokes it; holders of the instance call it.
        /// </summary>
        public Action UpdateDisplayState => _updateDisplayState;
    }
}
