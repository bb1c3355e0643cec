/*
 * Wraps a per-container BackgroundTaskManager behind the common background task manager lifecycle,
 * and waits until the task is started to build it. The constructor only records the container id
 * and a creation policy for initialization data. StartTaskCore then asks that policy for fresh
 * data and assembles a large graph: status writers, log event filters, persistent storage,
 * collectors, the database facade and the risk assessment controller. It builds the inner manager
 * from that graph, forwards the manager's two events and starts it. Collect and CollectFailedItems
 * delegate to the inner manager and throw until it exists, while Stop and Dispose stop it. Storage
 * lock policies use names that end with the product's audit system id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Sit.AIC;
using Ellavan.O365.Spa.Sit.Collect;
using Ellavan.O365.Spa.Sit.Collect.Common;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.Collect.Configuration.AIC;
using Ellavan.O365.Spa.Sit.Collect.Consumer;
using Ellavan.O365.Spa.Sit.Collect.Consumer.UsageStatistics;
using Ellavan.O365.Spa.Sit.Collect.Manager;
using Ellavan.O365.Spa.Sit.Collect.Snapshot;
using Ellavan.O365.Spa.Sit.CollectUsageStatistics;
using Ellavan.O365.Spa.Sit.Config;
using Ellavan.O365.Spa.Sit.Properties;
using Ellavan.O365.Spa.Sit.RiskAssessmentService;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.AicPermissions.Expert.Factory;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.O365.Spa.Sit.Snapshot.Writer;
using Ellavan.O365.Spa.Sit.Status;
using Ellavan.O365.Spa.Sit.Status.Filter;
using Ellavan.O365.Spa.Sit.Status.Filter.AIC;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.Spa.Common.Core.StorageAccessors;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.PersistentCollections;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.Adapter;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer;
using Ellavan.Spa.Common.Sit.Database.ImpersonationRunner;
using Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler;
using Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler.Factory;
using Ellavan.Spa.Common.Sit.Deprecated;
using Ellavan.Spa.Common.Sit.Deprecated.Adapter;
using Ellavan.Spa.Common.Sit.RiskAssessmentService;
using Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.StatusStorage.Adapter;
using Ellavan.Spa.Common.Sit.StatusStorage.Decorator;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;
using Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Executor;
using Ellavan.Spa.Common.Sit.Task.Scheduler;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Spa.Common.Sit.UI;
using CatalogFactory = Ellavan.Spa.Common.Sit.Catalog.Factory;
using PersistentCollectionsFactory = Ellavan.Spa.Common.Data.PersistentCollections.Factory;
using StorageAccessorsFactory = Ellavan.Spa.Common.Core.StorageAccessors.Factory;
using ContainerConfiguration = Ellavan.Spa.Common.Sit.Config.ContainerConfiguration;
using Timeouts = Ellavan.Spa.Common.Sit.Database.Timeouts;
using RaMetricsAggregator = Ellavan.O365.Spa.Sit.RiskAssessmentService.RaMetricsAggregator;

namespace Ellavan.O365.Spa.Sit.Container
{
    /// <summary>
    /// Decorator for <see cref="BackgroundTaskManager"/> implements <see cref="IContainerBackgroundTaskManager"/>.
    /// Background task manager proxy for container process.
    /// This proxy change behavior of manager for container using <see cref="IInitializationData"/> which is dynamic part of initialization.
    /// Static part of initialization for <see cref="BackgroundTaskManager"/> hold in proxy constructor.
    /// </summary>
    public class BackgroundTaskManagerProxy : global::Ellavan.Spa.Common.Core.Tasks.BackgroundTaskManager, IContainerBackgroundTaskManager
    {
        /// <summary>
        /// The one container this proxy serves. It scopes the status host id, the collection data,
        /// the session providers, the metrics storage and the database facade lookup built in
        /// CreateParameters.
        /// </summary>
        private readonly Guid _container;
        /// <summary>
        /// Supplies the dynamic part of initialization. CreateParameters calls Create once for each
        /// StartTaskCore run, so every start works from freshly produced data rather than a copy
        /// kept from the constructor.
        /// </summary>
        private readonly ICreationPolicy<IInitializationData> _initializationDataCreationPolicy;
        /// <summary>
        /// Null until StartTaskCore assigns it. Collect and CollectFailedItems check it through
        /// VerifyMainTaskManagerInitializationCompleted, and StopTaskCore uses a null-conditional
        /// call, so a stop before start does nothing.
        /// </summary>
        private BackgroundTaskManager _containerBackgroundTaskManager;

        /// <summary>
        /// Constructor of proxy for container background task manager
        /// </summary>
        /// <param name="container">Container</param>
        /// <param name="initializationDataCreationPolicy">Policy for produce <see cref="IInitializationData"/> for produce <see cref="BackgroundTaskManager"/></param>
        /// <param name="cancellationToken"> Async task cancellation token</param>
        public BackgroundTaskManagerProxy(Guid container, ICreationPolicy<IInitializationData> initializationDataCreationPolicy, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            _container = container;
            _initializationDataCreationPolicy = initializationDataCreationPolicy;
        }

        /// <summary>
        /// Format version passed to the persistent dictionary that stores risk assessment metrics.
        /// CreateRaMetricsFileStorage reads it through GetCurrentRaMetricsVersion, so both
        /// recreated and first-built metrics files use the same version.
        /// </summary>
        private static readonly Version RaMetricsVersion = new Version(1, 0);
        /// <summary>
        /// These names are built once, during type initialization, by appending the audit system id
        /// from ProductInfo.Get(). For an id of 7 this one becomes SitBulkManagerData_7. Because
        /// they are static initializers, an exception from ProductInfo.Get() surfaces as a
        /// TypeInitializationException the first time the class is used, and the class stays
        /// unusable after that.
        /// </summary>
        private static string BulkManagerDataName = string.Format("SitBulkManagerData_{0}", ProductInfo.Get().AuditSystemId);
        private static string BulkManagerFileLockPolicyName = string.Format("SitBulkManagerFileLock_{0}", ProductInfo.Get().AuditSystemId);
        private static string DatabaseLockPolicyName = string.Format("SitDatabaseLock_{0}", ProductInfo.Get().AuditSystemId);
        private static string RaMetricsFileLockPolicyName = string.Format("SitRaMetricsFileLock_{0}", ProductInfo.Get().AuditSystemId);
        private static string DatabaseContainersConfigurationLockPolicyName = string.Format("SitDatabaseContainersConfigurationLock_{0}", ProductInfo.Get().AuditSystemId);
        private static string StatusFileLockPolicyName = string.Format("SitStatusFileLock_{0}", ProductInfo.Get().AuditSystemId);
        private static string AicStatusFileLockPolicyName = string.Format("AicStatusFileLock_{0}", ProductInfo.Get().AuditSystemId);
        private static string CollectionDataLockPolicyName = string.Format("SitCollectionDataLock_{0}", ProductInfo.Get().AuditSystemId);
        private static string AicCollectionDataLockPolicyName = string.Format("AicCollectionDataLock_{0}", ProductInfo.Get().AuditSystemId);
        private static string DatabaseInstanceContextLockName = string.Format("SitDatabaseInstanceContextLock_{0}", ProductInfo.Get().AuditSystemId);
        /// <summary>
        /// Fixed timeout that Dispose passes to Stop through GetStopTimeout. It gives the inner
        /// manager five seconds to wind down.
        /// </summary>
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(5d);
        private static readonly Version BulkManagerVersion = new Version(1, 0);
        private static readonly Version CollectionDataVersion = new Version(1, 0);
        /// <summary>
        /// Class logger shared by static and instance code. It is also handed to the impersonation
        /// cache, the in-memory database maintainer and the logging status registrator, and it
        /// records rights-map configuration warnings.
        /// </summary>
        private static readonly ILog _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Event occurs when fist empty session was added to database
        /// </summary>
        public event EventHandler OnZeroSessionUploadedToDatabase;

        /// <summary>
        /// Event occurs when fist historical empty session was uploaded to remote storage
        /// </summary>
        public event EventHandler OnHistoricalSessionUploadedOnRemoteStorage;

        /// <summary>
        /// Collect container, queue collect of container.
        /// </summary>
        /// <param name="itemName">Container value</param>
        public void Collect(string itemName)
        {
            // Throws InvalidOperationException when StartTaskCore has not yet created the inner
            // manager, so callers get a clear message instead of a NullReferenceException on the
            // next line.
            VerifyMainTaskManagerInitializationCompleted();

            // The item name passes through unchanged. Queuing, execution and status updates for
            // the collect all happen inside the inner manager.
            _containerBackgroundTaskManager.Collect(itemName);
        }

        /// <summary>
        /// Collect all containers with collect failed state
        /// </summary>
        public void CollectFailedItems()
        {
            VerifyMainTaskManagerInitializationCompleted();

            _containerBackgroundTaskManager.CollectFailedItems();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Dispose only calls the inherited Stop with the fixed five-second timeout. No other
            // resources built in CreateParameters are released here.
            Stop(GetStopTimeout());
        }

        /// <summary>
        /// Get status provider
        /// </summary>
        /// <returns>Return status provider.</returns>
        public static IStatusProvider GetStatusProvider()
        {
            // Static, so callers can read status without creating a proxy. It reads the host SIT
            // status file through the same accessor chain that CreateParameters builds for the
            // container's status writer. It also uses a lock policy with the same name as the
            // writer's, StatusFileLockPolicyName.
            return new StatusProviderThreadSafeDecorator(new StatusProviderStorageAccessor(CreateCommonStatusFileAccessor(ProductInfo.Get())), CreateStatusFileLockPolicy());
        }

        /// <summary>
        /// Task start execution core method
        /// </summary>
        protected override void StartTaskCore()
        {
            // The snapshot creation policy is registered before anything else is built. The
            // components created in CreateParameters include collectors that obtain archive
            // snapshot writers from Snapshot.Factory.
            Snapshot.Factory.RegisterSnapshotCreationPolicy();

            // Most of the start-up work happens in the CreateParameters call. It pulls the
            // initialization data, builds the dependency graph and already starts the risk
            // assessment proxy controller. Executors and schedulers are new for each start. The
            // proxy's own cancellation token is passed in, so cancelling the proxy reaches the
            // inner manager.
            _containerBackgroundTaskManager = new BackgroundTaskManager(
                _container,
                CreateTasks(),
                CreateParameters(),
                CreateUploadTaskExecutor(),
                CreateUpdateSessionDataTaskExecutor(),
                CreateUpdateSessionDataScheduler(),
                CancellationToken);

            // Handlers are attached before Start, so any event the inner manager raises while
            // starting is already forwarded to subscribers of the proxy.
            _containerBackgroundTaskManager.OnZeroSessionUploadedToDatabase += OnContainerBackgroundTaskManagerOnZeroSessionUploadedToDatabase;
            _containerBackgroundTaskManager.OnHistoricalSessionUploadedOnRemoteStorage +=
                OnContainerBackgroundTaskManagerOnHistoricalSessionUploadedOnRemoteStorage;

            // The field is assigned before Start runs. If Start throws, the field still holds the
            // manager, VerifyMainTaskManagerInitializationCompleted passes, and StopTaskCore will
            // still call Stop on it.
            _containerBackgroundTaskManager.Start();
        }

        /// <summary>
        /// Lost from the file; written from StartTaskCore (as in 147's container proxy): the
        /// manager built there is stopped within the timeout (nothing to stop before start).
        /// </summary>
        protected override void StopTaskCore(TimeSpan timeout)
        {
            // The null-conditional call turns a stop into a no-op when StartTaskCore has not run,
            // or when it failed before the assignment. Otherwise the timeout is passed on
            // unchanged to the inner manager.
            _containerBackgroundTaskManager?.Stop(timeout);
        }

        private void OnContainerBackgroundTaskManagerOnZeroSessionUploadedToDatabase(object sender, EventArgs e)
        {
            // The inner manager's sender and arguments are passed through, so handlers see the
            // inner manager, not this proxy, as sender. When nobody has subscribed, the event is
            // null and the call does nothing.
            OnZeroSessionUploadedToDatabase?.Invoke(sender, e);
        }

        private void OnContainerBackgroundTaskManagerOnHistoricalSessionUploadedOnRemoteStorage(object sender, EventArgs e)
        {
            // Same forwarding as the zero-session handler: the original sender and arguments are
            // kept, and a missing subscriber list is skipped.
            OnHistoricalSessionUploadedOnRemoteStorage?.Invoke(sender, e);
        }

        private void VerifyMainTaskManagerInitializationCompleted()
        {
            // Shared guard for the public collect methods. The field is set only in StartTaskCore,
            // so this checks that start has at least reached construction of the inner manager.
            if (_containerBackgroundTaskManager == null)
            {
                throw new InvalidOperationException("Initialization has not been completed.");
            }
        }

        private static BackgroundTaskManager.ITasks CreateTasks()
        {
            return new Tasks();
        }

        private BackgroundTaskManager.ISpoParameters CreateParameters()
        {
            // Called once per start. Every later step reads the license managers, host
            // configuration, log writers, throttling period and lock policies from this one
            // instance.
            IInitializationData initializationData = _initializationDataCreationPolicy.Create();

            IProductInfo productInfo = GetProductInfo();
            // SIT and AIC status each get their own file, lock policy and log event filter. They
            // share the throttling period and the log writer from the initialization data.
            IStorageAccessor<CommonStatus> commonStatusFileAccessor = CreateCommonStatusFileAccessor(productInfo);
            IStorageAccessor<CommonStatus> commonStatusAicFileAccessor = CreateCommonStatusAicFileAccessor(productInfo);
            ILockPolicy commonStatusFileLockPolicy = CreateStatusFileLockPolicy();
            ILockPolicy commonStatusAicFileLockPolicy = CreateAicStatusFileLockPolicy();
            // ReSharper disable once PossibleNullReferenceException
            ISpoStateInTimeLogEventFilter commonStatusLogEventFilter = CreateStateInTimeLogEventFilter(
                initializationData.HostConfigurationManager, productInfo, initializationData.ManagedObjectConfigurationLockPolicy);
            IStateInTimeLogEventFilter aicCommonStatusLogEventFilter =
                CreateAicStateInTimeLogEventFilter(initializationData.HostConfigurationManager, productInfo, initializationData.ManagedObjectConfigurationLockPolicy);
            // The SIT status is the one handed to the status registrator, the database facade and
            // the collect manager. The AIC status goes only to the collect manager and to
            // Parameters.
            ISpoCommonStatus commonStatus = CreateSpoCommonStatus(
                commonStatusFileAccessor,
                commonStatusFileLockPolicy,
                initializationData.ThrottlingPeriod,
                initializationData.StateInTimeLogEventFactory,
                initializationData.LogWriter,
                commonStatusLogEventFilter);
            ICommonStatus aicCommonStatus = CreateAicCommonStatus(
                commonStatusAicFileAccessor,
                commonStatusAicFileLockPolicy,
                initializationData.ThrottlingPeriod,
                initializationData.AicLogEventFactory,
                initializationData.LogWriter,
                aicCommonStatusLogEventFilter);
            // The registrator behind this provider is created on the first Get. It records status
            // both into the SIT common status and into the class log.
            IProvider<IStatusRegistrator> statusRegistratorProvider = CreateStatusRegistratorProvider(commonStatus, _log);
            // The rights map resolves each item's managed object configuration through the
            // initialization data's creation policy, passing null as its first argument. An
            // adapter of the same shape is built again for the collect manager and for Parameters,
            // and each one calls the same policy.
            IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> aicRightsMap = CreateAicRightsMap(
                new ContextCreationPolicyAdapter<IManagedObjectConfiguration, HostItemKey>(c => initializationData.ManagedObjectConfigurationCreationPolicy.Create(null, c)));
            // One impersonation cache serves both the remote collector sessions provider and,
            // through a cancellation decorator, the database facade, so both draw tokens from the
            // same cache.
            ImpersonationCache impersonationCache = CreateImpersonationCache();
            // The returned provider fills several roles below: the refreshable
            // containers-configuration dictionary, the common configuration and the risk
            // assessment settings source. It is also the source of the current container's
            // configuration, so all of these see one instance.
            IConfigurationProvider configurationProvider = CreateConfigurationProvider(initializationData.ConfigurationNodesHolder);
            IProvider<ContainerConfiguration> currentContainerConfigurationProvider = CreateCurrentContainerConfigurationProvider(configurationProvider, _container);
            ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer = CreateZeroSessionSnapshotsSynchronizer();
            AicSessionSnapshotsSynchronizer aicSessionSnapshotsSynchronizer = CreateAicSessionSnapshotsSynchronizer();
            // Each raw collection file is then wrapped in a per-container CollectionDataStorage.
            // The raw SIT collection is also passed to Parameters without that wrapper.
            IPersistentKeyedCollection<Guid, CollectionData> collectionDataStorage = CreateCollectionDataStorage(productInfo);
            IPersistentKeyedCollection<Guid, CollectionData> aicCollectionDataStorage = CreateAicCollectionDataStorage(productInfo);
            CollectionDataStorage sitCollectionDataStorage = CreateCollectionDataStorage(collectionDataStorage, _container);
            CollectionDataStorage aicSitCollectionDataStorage = CreateCollectionDataStorage(aicCollectionDataStorage, _container);

            // SIT and AIC keep their session catalogs in separate local folders, and each folder
            // gets its own cached provider of extended collector sessions.
            string sitLocalFolderPath = ProductConfigurationHelper.GetSitLocalFolderPath(productInfo);
            string aicLocalFolderPath = ProductConfigurationHelper.GetAicLocalFolderPath(productInfo);

            IRefreshableProvider<ICollectorSessionsExtended> collectorSessionsExtendedProvider = CreateCollectorSessionsExtendedProvider(sitLocalFolderPath);
            IRefreshableProvider<ICollectorSessionsExtended> aicCollectorSessionsExtendedProvider = CreateCollectorSessionsExtendedProvider(aicLocalFolderPath);

            // Remote collector sessions depend on the common configuration and the shared
            // impersonation cache. The same provider feeds the container sessions adapter, the UI
            // manager facade and Parameters.
            IRefreshableProvider<ICollectorSessions> collectorSessionsProvider = CreateCollectorSessionsProvider(productInfo, configurationProvider, impersonationCache);

            IProvider<IContainerSessionsExtended> containerSessionsExtendedProvider = CreateContainerSessionsExtendedProvider(_container, collectorSessionsExtendedProvider);
            // The AIC extended provider is refreshed and read once, here during parameter
            // building, and the value returned by Get is not kept. The SIT extended provider gets
            // no such call at this point.
            aicCollectorSessionsExtendedProvider.Refresh();
            aicCollectorSessionsExtendedProvider.Get();

            // Both extended session providers are narrowed to this container by an adapter. Each
            // adapter is wrapped with its own MonitorResourceLock.
            IProvider<IContainerSessionsExtended> aicContainerSessionsExtendedProvider = CreateContainerSessionsExtendedProvider(_container, aicCollectorSessionsExtendedProvider);

            IProvider<IContainerSessions> containerSessionsProvider = CreateContainerSessionsProvider(_container, collectorSessionsProvider);
            // The bulk manager is keyed by BulkManagerDataName and backed by a recreatable
            // persistent file. The same instance goes to both the database facade and Parameters.
            InterprocessBulkDataManager<BulkInitContext> bulkManager = CreateBulkManager(productInfo);

            ILicenseManager licenseManager = initializationData.LicenseManager;
            ILicenseManager aicLicenseManager = initializationData.AicLicenseManager;

            // Only the SIT license manager decides whether risk assessment is allowed. The AIC
            // license manager is only forwarded to Parameters.
            IRefreshableProvider<bool> isRiskAssessmentAllowed = CreateIsRiskAssessmentAllowedProvider(licenseManager);

            // configurationProvider is passed twice: once as the refreshable
            // containers-configuration dictionary and once as the common configuration provider.
            IDatabaseFacade databaseFacade = CreateDatabaseFacade(
                configurationProvider,
                configurationProvider,
                currentContainerConfigurationProvider,
                containerSessionsExtendedProvider,
                aicContainerSessionsExtendedProvider,
                containerSessionsProvider,
                commonStatus,
                impersonationCache,
                bulkManager,
                zeroSessionSnapshotsSynchronizer,
                aicSessionSnapshotsSynchronizer,
                aicRightsMap,
                sitCollectionDataStorage,
                aicSitCollectionDataStorage,
                productInfo,
                CancellationToken,
                _container,
                isRiskAssessmentAllowed);

            // The lookup given to the UI facade accepts only this proxy's container. For an id
            // equal to _container it returns databaseFacade; for any other Guid it throws
            // ArgumentException naming both the actual and the expected id. The service id is the
            // audit system id in string form.
            IProvider<StateInTimeUIManagerFacade> stateInTimeUiManager = CreateStateInTimeUIManagerFacade(
                productInfo.AuditSystemId.ToString(), id => _container == id
                    ? databaseFacade
                    : throw new ArgumentException($"Invalid container: actual {id}, expected {_container}."),
                collectorSessionsProvider);

            // Get is called here, while the parameters are still being built, so the handler is
            // bound to the facade instance the provider returns now. Zero-session updates raised
            // by the database facade then reach that facade's UpdateDisplayState.
            databaseFacade.UpdateZeroSessionHandler += stateInTimeUiManager.Get().UpdateDisplayState;

            // The failed-items source queries the initialization data's status provider with the
            // container Guid's string form as host id. It runs the query again on every Get, so
            // the list follows the status file over time.
            IContainerCollectManager collectManager = CreateCollectManager(
                commonStatus,
                aicCommonStatus,
                configurationProvider,
                CreateSitCollectUsageStatisticsConsumer(_container),
                CreateFailedItemsProvider(_container.ToString(), initializationData.StatusProvider),
                initializationData.HostConfigurationManager,
                new ContextCreationPolicyAdapter<IManagedObjectConfiguration, HostItemKey>(c => initializationData.ManagedObjectConfigurationCreationPolicy.Create(null, c)),
                aicRightsMap,
                licenseManager);

            // Re-evaluated on every Get, so it reflects the host configuration at that moment.
            // Only items marked Configured are returned, as a list built at call time.
            IProvider<IEnumerable<HostItemKey>> configuredItemsProvider =
                new ProviderFunction<IEnumerable<HostItemKey>>(() => GetHostConfiguredContainersIds(initializationData.HostConfigurationManager));

            // The controller is started inside CreateRaServiceProxyController, so risk assessment
            // work begins during StartTaskCore, before the inner manager has been constructed.
            RaServiceProxyController raServiceProxyController = CreateRaServiceProxyController(
                productInfo, configurationProvider, statusRegistratorProvider, CommonConfigurationDefaults.Pattern.RiskAssessmentConfiguration, CancellationToken);

            // Parameters receives most of the objects built above plus two new lock policies, one
            // for the database and one for its containers configuration. configurationProvider
            // again fills several slots.
            Parameters parameters = new Parameters(productInfo, commonStatus, aicCommonStatus, licenseManager, aicLicenseManager, databaseFacade,
                sitCollectionDataStorage, aicSitCollectionDataStorage, configurationProvider, currentContainerConfigurationProvider, configurationProvider,
                containerSessionsProvider, zeroSessionSnapshotsSynchronizer, aicSessionSnapshotsSynchronizer, containerSessionsExtendedProvider,
                aicContainerSessionsExtendedProvider, CreateDatabaseLockPolicy(), CreateDatabaseContainersConfigurationLockPolicy(), impersonationCache,
                configurationProvider, collectManager, stateInTimeUiManager, collectorSessionsProvider, collectionDataStorage, bulkManager,
                collectorSessionsExtendedProvider, raServiceProxyController,
                new ContextCreationPolicyAdapter<IManagedObjectConfiguration, HostItemKey>(c => initializationData.ManagedObjectConfigurationCreationPolicy.Create(null, c)),
                configuredItemsProvider, isRiskAssessmentAllowed, initializationData.HostConfigurationManager, initializationData.DcReceiverManager,
                initializationData.UpdateConfigurationNodesLockPolicy, initializationData.ConfigurationRootNodeFactory, initializationData.ManagedObject,
                initializationData.RootNode);

            // UpdateCacheNodes runs once on the finished parameters, before they reach the inner
            // manager's constructor in StartTaskCore.
            parameters.UpdateCacheNodes();
            return parameters;
        }

        private static ISpoStateInTimeLogEventFilter CreateStateInTimeLogEventFilter(
            IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager,
            IProductInfo productInfo,
            ILockPolicy managedObjectConfigurationLockPolicy)
        {
            // The same per-item filter provider is used both directly by the top-level filter and
            // inside every per-container filter, so item-level decisions agree at both levels.
            IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemFilterContextProvider =
                CreateHostStateInTimeItemLogEventFilterContextProvider(configurationManager, productInfo, managedObjectConfigurationLockPolicy);

            // Built from three parts: a provider that yields an empty set of container ids, a
            // per-container filter provider keyed by Guid, and the per-item filter provider keyed
            // by HostItemKey.
            return new StateInTimeLogEventFilter(
                CreateTakeContainerIdProvider(),
                CreateContainerLogEventFilter(CreateContainerIdItemProvider(), itemFilterContextProvider),
                itemFilterContextProvider);
        }

        private static IStateInTimeLogEventFilter CreateAicStateInTimeLogEventFilter(
            IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager,
            IProductInfo productInfo,
            ILockPolicy managedObjectConfigurationLockPolicy)
        {
            IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> itemFilterContextProvider =
                CreateAicStateInTimeItemLogEventFilterContextProvider(configurationManager, productInfo, managedObjectConfigurationLockPolicy);

            // AIC counterpart of the SIT filter. It uses AIC filter types but resolves item
            // configuration through the same TryFindItemConfiguration lookup.
            return new AicLogEventFilter(
                CreateTakeContainerIdProvider(),
                CreateAicContainerLogEventFilter(CreateContainerIdItemProvider(), itemFilterContextProvider),
                itemFilterContextProvider);
        }

        private static IProvider<ICollection<int>> CreateTakeContainerIdProvider()
        {
            // Each Get yields a new empty HashSet, so a caller can fill it without affecting any
            // other caller.
            return new ProviderFunction<ICollection<int>>(() => new HashSet<int>());
        }

        private static IContextProvider<Guid, ISpoStateInTimeContainerLogEventFilter> CreateContainerLogEventFilter(
            IContextProvider<Guid, IProvider<ICollection<int>>> containerIdItemProvider,
            IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> hostItemFilterProvider)
        {
            // Each container Guid gets a filter built on demand. The lambda fetches that
            // container's id provider and calls the overload taking a provider, which constructs
            // the actual filter object.
            return new ContextProviderFunction<Guid, ISpoStateInTimeContainerLogEventFilter>(container =>
            {
                IProvider<ICollection<int>> containerIdProvider = containerIdItemProvider.Get(container);
                return CreateContainerLogEventFilter(containerIdProvider, hostItemFilterProvider);
            });
        }

        private static IContextProvider<Guid, IStateInTimeContainerLogEventFilter> CreateAicContainerLogEventFilter(IContextProvider<Guid,
            IProvider<ICollection<int>>> containerIdItemProvider, IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> hostItemFilterProvider)
        {
            return new ContextProviderFunction<Guid, IStateInTimeContainerLogEventFilter>(container =>
            {
                IProvider<ICollection<int>> containerIdProvider = containerIdItemProvider.Get(container);
                return CreateAicContainerLogEventFilter(containerIdProvider, hostItemFilterProvider);
            });
        }

        private static ISpoStateInTimeContainerLogEventFilter CreateContainerLogEventFilter(IProvider<ICollection<int>> containerIdProvider,
            IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> hostItemFilterProvider)
        {
            return new StateInTimeContainerLogEventFilter(containerIdProvider, hostItemFilterProvider);
        }

        private static IStateInTimeContainerLogEventFilter CreateAicContainerLogEventFilter(IProvider<ICollection<int>> containerIdProvider,
            IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> hostItemFilterProvider)
        {
            return new AicContainerLogEventFilter(containerIdProvider, hostItemFilterProvider);
        }

        private static IContextProvider<Guid, IProvider<ICollection<int>>> CreateContainerIdItemProvider()
        {
            // The Guid argument is ignored: every container receives a provider of new empty sets.
            return new ContextProviderFunction<Guid, IProvider<ICollection<int>>>(a => CreateTakeContainerIdProvider());
        }

        private static IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> CreateHostStateInTimeItemLogEventFilterContextProvider(
            IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager,
            IProductInfo productInfo,
            ILockPolicy managedObjectConfigurationLockPolicy)
        {
            // For each item key, this builds a filter whose container ids come from a
            // StateInTimeItemLogEventFilterProvider. That provider resolves the item's
            // configuration through TryFindItemConfiguration, under the managed object
            // configuration lock policy.
            return new ContextProviderFunction<HostItemKey, IStateInTimeItemLogEventFilter>(itemKey =>
                CreateStateInTimeItemLogEventFilter(
                    CreateItemContainerIdsProvider(itemKey, productInfo, configurationManager, managedObjectConfigurationLockPolicy)));
        }

        private static IContextProvider<HostItemKey, IStateInTimeItemLogEventFilter> CreateAicStateInTimeItemLogEventFilterContextProvider(
            IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager,
            IProductInfo productInfo,
            ILockPolicy managedObjectConfigurationLockPolicy)
        {
            return new ContextProviderFunction<HostItemKey, IStateInTimeItemLogEventFilter>(itemKey =>
                CreateAicItemLogEventFilter(
                    CreateItemContainerIdsProvider(itemKey, productInfo, configurationManager, managedObjectConfigurationLockPolicy)));
        }

        private static IStateInTimeItemLogEventFilter CreateStateInTimeItemLogEventFilter(IProvider<ICollection<int>> containerIdsProvider)
        {
            return new StateInTimeItemLogEventFilter(containerIdsProvider);
        }

        private static IStateInTimeItemLogEventFilter CreateAicItemLogEventFilter(IProvider<ICollection<int>> containerIdsProvider)
        {
            return new AicItemLogEventFilter(containerIdsProvider);
        }

        private static IProvider<ICollection<int>> CreateItemContainerIdsProvider(
            HostItemKey itemKey,
            IProductInfo productInfo,
            IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager,
            ILockPolicy managedObjectConfigurationLockPolicy)
        {
            // The lookup lambda takes its key as an argument rather than capturing itemKey, so the
            // provider can resolve configurations for whatever key it passes.
            return new StateInTimeItemLogEventFilterProvider(
                itemKey, productInfo,
                new ContextProviderFunction<HostItemKey, InstanceConfiguration>(key => TryFindItemConfiguration(key, configurationManager)), managedObjectConfigurationLockPolicy);
        }

        private static InstanceConfiguration TryFindItemConfiguration(HostItemKey itemKey, IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager)
        {
            // Tries an exact key lookup first. If that gives null, it scans all items comparing
            // ContainerId and ItemValue without regard to case. For example, a key with ItemValue
            // "Site1" matches an item stored as "SITE1" under the same container id. The result is
            // null when neither step matches.
            InstanceConfiguration targetConfiguration = configurationManager.TryGetItemByKey(itemKey) ?? configurationManager.GetItems().FirstOrDefault(item =>
                string.Equals(item.Key.ContainerId, itemKey.ContainerId, StringComparison.OrdinalIgnoreCase) && string.Equals(item.Key.ItemValue, itemKey.ItemValue, StringComparison.OrdinalIgnoreCase));

            return targetConfiguration;
        }

        private static ISpoCommonStatus CreateSpoCommonStatus(
            IStorageAccessor<CommonStatus> commonStatusFileAccessor,
            ILockPolicy commonStatusFileLockPolicy,
            TimeSpan throttlingPeriod,
            ISpoStateInTimeLogEventFactory stateInTimeLogEventFactory,
            IDataSetWriter<LogEventInfo> logEventFileWriter,
            ISpoStateInTimeLogEventFilter commonStatusLogEventFilter)
        {
            // Every string context receives the same shared log event writer. This policy serves
            // both the storage accessor and the SPO writer below.
            IContextCreationPolicy<IDataSetWriter<LogEventInfo>, string> logEventWriterContextCreationPolicy =
                CreateLogEventWriter(logEventFileWriter);

            // The writer sits on a storage accessor configured with the throttling period, the log
            // event factory and the shared file writer. It also gets a per-item writer policy that
            // tags events with the item's value.
            SpoCommonStatusWriter commonStatus = new SpoCommonStatusWriter(
                new CommonStatusClientStorageAccessor(
                    commonStatusFileAccessor,
                    throttlingPeriod,
                    stateInTimeLogEventFactory,
                    logEventFileWriter,
                    logEventWriterContextCreationPolicy,
                    CreateItemLogEventWriter(logEventFileWriter)), stateInTimeLogEventFactory, logEventWriterContextCreationPolicy);

            // Layering, outermost first: log event filter, SPO lock decorator, common lock
            // decorator, writer. Both lock layers use the same lock policy, and the SPO lock layer
            // also receives the writer itself next to the wrapped common layer.
            return new SpoCommonStatusFilterDecorator(
                new SpoCommonStatusLockPolicyDecorator(
                    new CommonStatusLockPolicyDecorator(commonStatus, commonStatusFileLockPolicy), commonStatus, commonStatusFileLockPolicy), commonStatusLogEventFilter);
        }

        private static ICommonStatus CreateAicCommonStatus(
            IStorageAccessor<CommonStatus> commonStatusAicFileAccessor,
            ILockPolicy commonStatusAicFileLockPolicy,
            TimeSpan throttlingPeriod,
            IStateInTimeLogEventFactory aicLogEventFactory,
            IDataSetWriter<LogEventInfo> logEventFileWriter,
            IStateInTimeLogEventFilter commonStatusLogEventFilter)
        {
            // The AIC status has no SPO writer layer. Its storage accessor is wrapped directly in
            // one lock decorator and then in the AIC filter decorator.
            return new AicCommonStatusFilterDecorator(
                new CommonStatusLockPolicyDecorator(new CommonStatusClientStorageAccessor(
                        commonStatusAicFileAccessor,
                        throttlingPeriod,
                        aicLogEventFactory,
                        logEventFileWriter,
                        CreateLogEventWriter(logEventFileWriter),
                        CreateItemLogEventWriter(logEventFileWriter)),
                    commonStatusAicFileLockPolicy), commonStatusLogEventFilter);
        }

        private static IRefreshableProvider<bool> CreateIsRiskAssessmentAllowedProvider(ILicenseManager licenseManager)
        {
            // The adapter calls GetLicense().IsRiskAssessmentEnabled each time the creation policy
            // runs, so the value follows the license at that time rather than the license at
            // construction.
            return new CreationPolicyRefreshableProvider<bool>(
                new CreationPolicyAdapter<bool>(() => licenseManager.GetLicense().IsRiskAssessmentEnabled));
        }

        private static IProvider<IStatusRegistrator> CreateStatusRegistratorProvider(ICommonStatus commonStatus, ILog log)
        {
            // The registrator is built on the first Get rather than while the parameters are
            // assembled.
            return new LazyInitializationProvider<IStatusRegistrator>(() => CreateStatusRegistrator(commonStatus, log));
        }

        private static IStatusRegistrator CreateStatusRegistrator(ICommonStatus commonStatus, ILog log)
        {
            CommonStatusAdapter commonStatusAdapter = new CommonStatusAdapter(commonStatus);

            LoggerStatusRegistrator loggerStatusRegistrator = new LoggerStatusRegistrator(log);

            // Each registration is fanned out to both the common status adapter and the logger
            // registrator, listed in that order.
            return new StatusRegistratorCompositor(new IStatusRegistrator[] { commonStatusAdapter, loggerStatusRegistrator });
        }

        private static IStorageAccessor<CommonStatus> CreateCommonStatusFileAccessor(IProductInfo productInfo)
        {
            string statusFileName = ProductConfigurationHelper.GetHostSitStatusFileName(productInfo);

            // Layering: level calculation outermost, then a recreate decorator. That decorator
            // holds the first accessor, a policy that builds a fresh accessor for the same file,
            // and the file name.
            return new StatusAccessorLevelCalculateDecorator(new StorageAccessorRecreateDecorator<CommonStatus>(
                CreateStatusFileStorageAccessor(statusFileName),
                new CreationPolicyAdapter<IStorageAccessor<CommonStatus>>(() => CreateStatusFileStorageAccessor(statusFileName)),
                statusFileName));
        }

        private static IStorageAccessor<CommonStatus> CreateCommonStatusAicFileAccessor(IProductInfo productInfo)
        {
            string statusFileName = ProductConfigurationHelper.GetHostAicStatusFileName(productInfo);

            // AIC counterpart of the SIT accessor chain; only the status file name differs.
            return new StatusAccessorLevelCalculateDecorator(new StorageAccessorRecreateDecorator<CommonStatus>(
                CreateStatusFileStorageAccessor(statusFileName),
                new CreationPolicyAdapter<IStorageAccessor<CommonStatus>>(() => CreateStatusFileStorageAccessor(statusFileName)),
                statusFileName));
        }

        private static IStorageAccessor<CommonStatus> CreateStatusFileStorageAccessor(string statusFileName)
        {
            // Only the file name and the final flag, true, are set; the three arguments in between
            // are passed as null.
            return StorageAccessorsFactory.GetFileStorageAccessor<CommonStatus>(statusFileName, null, null, null, true);
        }

        private static IEnumerable<HostItemKey> GetHostConfiguredContainersIds(IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager)
        {
            // ToList copies the keys at call time, so later configuration changes do not alter a
            // list that has already been returned.
            return configurationManager.GetItems().Where(el => el.Configured).Select(el => el.Key).ToList();
        }

        private static IContextCreationPolicy<IDataSetWriter<LogEventInfo>, string> CreateLogEventWriter(IDataSetWriter<LogEventInfo> logEventWriter)
        {
            // The context string is ignored; every context gets the one writer passed in.
            return ContextCreationPolicyFactory.Create<IDataSetWriter<LogEventInfo>, string>(c => logEventWriter);
        }

        private static IContextCreationPolicy<IDataSetWriter<LogEventInfo>, HostItemKey> CreateItemLogEventWriter(IDataSetWriter<LogEventInfo> logEventWriter)
        {
            // Each item key gets its own decorator, which adds that key's ItemValue to events
            // written through the shared writer.
            return ContextCreationPolicyFactory.Create<IDataSetWriter<LogEventInfo>, HostItemKey>(c => new EventWriterExtendedStringDecorator(logEventWriter, new[] { c.ItemValue }));
        }

        private IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> CreateAicRightsMap(IContextCreationPolicy<IManagedObjectConfiguration, HostItemKey> managedObjectConfigurationContextCreationPolicy)
        {
            // The map is resolved on every call and is not cached here, so configuration changes
            // are seen on the next lookup.
            return new ContextProviderFunction<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>>(c =>
            {
                IManagedObjectConfiguration configuration = null;

                try
                {
                    // Only an InvalidOperationException from the creation policy is caught. It is
                    // logged as a warning, and the item is then treated as not configured. Any
                    // other exception propagates unchanged.
                    configuration = managedObjectConfigurationContextCreationPolicy.Create(c);
                }
                catch (InvalidOperationException ex)
                {
                    _log.Warn(ex.Message);
                }

                // A null configuration, whether returned by the policy or left by a caught
                // exception, becomes an ArgumentException whose message includes the key.
                if (configuration == null)
                {
                    throw new ArgumentException(string.Format(Resources.TheConfigurationXisNotConfigured, c));
                }

                // Validation runs under the configuration's lock, through Utils.ExecuteWithLock,
                // before the map is read. Any exception from validation propagates to the caller.
                Utils.ExecuteWithLock(configuration, () => configuration.ValidateConfiguration());
                Dictionary<AicRightsMappingSource, HashSet<string>> aicRightsMap = configuration.AicRightsMap;

                // A missing map becomes an ArgumentException whose message ends with the rights
                // map file name from the configuration parameters.
                if (aicRightsMap == null)
                {
                    throw new ArgumentException(Resources.TheXFileIsRequired + configuration.ConfigParameters.AicRightsMapFileName);
                }

                return aicRightsMap;
            });
        }

        private IContainerCollectManager CreateCollectManager(
            ICommonStatus commonStatus,
            ICommonStatus aicCommonStatus,
            IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> configurationProvider,
            ICreationPolicy<ICollectUsageStatisticsConsumer> statisticsConsumerFactory,
            IProvider<IEnumerable<HostItemKey>> collectedItemStatusesProvider,
            IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager,
            IContextCreationPolicy<IManagedObjectConfiguration, HostItemKey> objectConfigurationContextPolicy,
            IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> aicRightsMap,
            ILicenseManager licenseManager)
        {
            // Three separate thread-pool executors keep SIT collection, AIC collection and usage
            // statistics collection on their own executors.
            ThreadPoolTaskExecutor<HostItemKey> collectTaskExecutor = new ThreadPoolTaskExecutor<HostItemKey>();
            ThreadPoolTaskExecutor<HostItemKey> aicCollectTaskExecutor = new ThreadPoolTaskExecutor<HostItemKey>();
            ThreadPoolTaskExecutor<HostItemKey> statisticsCollectTaskExecutor = new ThreadPoolTaskExecutor<HostItemKey>();

            // SIT and AIC collectors differ in risk indexer and log. Statistics collectors use
            // stubs for status and snapshot path, and they take their statistics consumer from the
            // caller.
            IContextCreationPolicy<ISnapshotCollector, HostItemKey, CollectConfiguration, ICollectStatus, IItemSnapshotPathProvider, CancellationToken> collectorFactory =
                CreationTaskSnapshotCollectorFactory();
            IContextCreationPolicy<IAicSnapshotCollector, HostItemKey, CollectConfiguration, ICollectStatus, IItemSnapshotPathProvider, CancellationToken> aicCollectorFactory =
                CreationTaskAicCollectorFactory(aicRightsMap);
            IContextCreationPolicy<IStatisticsCollector, HostItemKey, CollectConfiguration, ICollectUsageStatisticsConsumer, CancellationToken> statisticsCollectorFactory =
                CreationTaskStatisticsCollectorFactory();

            // Both snapshot path providers read the host configuration, one for SIT snapshots and
            // one for AIC snapshots.
            IContextProvider<HostItemKey, IItemSnapshotPathProvider> snapshotPathProvider = CreateItemSnapshotPathProvider(configurationManager, SnapshotType.Sit);
            IContextProvider<HostItemKey, IItemSnapshotPathProvider> aicSnapshotPathProvider = CreateItemSnapshotPathProvider(configurationManager, SnapshotType.Aic);

            ItemConfigurationConverter converter = new ItemConfigurationConverter();
            AicConfigurationConverter aicConverter = new AicConfigurationConverter();
            StatisticsConfigurationConverter statisticsConverter = new StatisticsConfigurationConverter();

            // Each item gets a collect status adapter over its entry in the SIT or the AIC common
            // status.
            IContextCreationPolicy<ICollectStatus, HostItemKey> statusAdapterFactory = CreateCollectStatusContextCreationPolicy(commonStatus);
            IContextCreationPolicy<ICollectStatus, HostItemKey> aicStatusAdapterFactory = CreateCollectStatusContextCreationPolicy(aicCommonStatus);
            // One monitor lock is handed to the collect manager, which uses it as its own resource
            // lock.
            MonitorResourceLock resourceLock = new MonitorResourceLock();

            ContainerCollectManagerProxy manager = new ContainerCollectManagerProxy(new ContainerCollectManager(
                collectTaskExecutor,
                aicCollectTaskExecutor,
                statisticsCollectTaskExecutor,
                collectorFactory,
                aicCollectorFactory,
                statisticsCollectorFactory,
                snapshotPathProvider,
                aicSnapshotPathProvider,
                statusAdapterFactory,
                aicStatusAdapterFactory,
                statisticsConsumerFactory,
                collectedItemStatusesProvider,
                converter,
                aicConverter,
                statisticsConverter,
                objectConfigurationContextPolicy,
                configurationProvider,
                licenseManager,
                resourceLock));

            // Configuration updates are filtered before they reach the manager. Only items whose
            // key is found in the host configuration with Configured true are kept. For items A
            // (configured), B (absent) and C (present but not configured), the action receives
            // only A. The three flags pass through unchanged.
            manager.UpdateConfigurationProxy = (isUpdateSiteItem, isUpdateAicItems, isUpdateCacheNodes, items, action) =>
                action(isUpdateSiteItem, isUpdateAicItems, isUpdateCacheNodes,
                    items
                        .Where(el => configurationManager.TryGetItemByKey(el.Key)?.Configured == true)
                        .ToDictionary(el => el.Key, el => el.Value));

            return manager;
        }

        private RaServiceProxyController CreateRaServiceProxyController(IProductInfo productInfo, IProvider<CommonConfiguration>
            commonConfigurationProvider, IProvider<IStatusRegistrator> statusRegistratorProvider, RiskAssessmentConfiguration configuration, CancellationToken cancellationToken)
        {
            // Per-item metrics are derived from snapshot holders by RaMetricsAggregator. The
            // settings come from the default risk assessment configuration pattern, and metrics
            // are stored in the file built by CreateRaMetricsStorage.
            RaServiceProxyController raServiceProxyController = RaServiceProxyFactory.GetProxyController(
                productInfo.AuditSystemId.ToString(),
                CreateRaMetricsStorage(productInfo),
                commonConfigurationProvider,
                statusRegistratorProvider,
                configuration,
                holders => RaMetricsAggregator.GetItemMetricsDictionaryFromSnapshots(holders),
                cancellationToken);

            // The controller is started before it is returned, so it runs as soon as
            // CreateParameters reaches this point.
            raServiceProxyController.Start();
            return raServiceProxyController;
        }

        private ContainerMetricsStorage CreateRaMetricsStorage(IProductInfo productInfo)
        {
            // The metrics file name comes from the product configuration. One lock policy instance
            // serves the first file and every recreated one.
            string fileName = ProductConfigurationHelper.GetRiskAssessmentMetricsStorageFileName(productInfo);
            ILockPolicy lockPolicy = CreateRaMetricsLockPolicy();
            CreationPolicyAdapter<IPersistentKeyedCollection<Guid, ContainerMetrics>> fileStorageCreationPolicy =
                new CreationPolicyAdapter<IPersistentKeyedCollection<Guid, ContainerMetrics>>(() => CreateRaMetricsFileStorage(fileName, lockPolicy));

            // The first collection and the recreate policy come from the same adapter, so a
            // recreated file keeps the same name, version and lock policy. The outer storage also
            // takes the lock and the container id.
            return new ContainerMetricsStorage(
                new PersistentKeyedCollectionRecreateDecorator<Guid, ContainerMetrics>(
                    fileStorageCreationPolicy.Create(),
                    fileStorageCreationPolicy,
                    fileName),
                lockPolicy,
                _container);
        }

        private static PersistentDictionary<Guid, ContainerMetrics> CreateRaMetricsFileStorage(string fileName, ILockPolicy lockPolicy)
        {
            // Uses the version from RaMetricsVersion, sets both boolean options to true and passes
            // the caller's lock policy.
            return PersistentCollectionsFactory.GetPersistentDictionary<Guid, ContainerMetrics>(
                fileName,
                GetCurrentRaMetricsVersion(),
                true,
                true,
                lockPolicy);
        }

        private static ILockPolicy CreateRaMetricsLockPolicy()
        {
            return new MutexLockPolicy(RaMetricsFileLockPolicyName);
        }

        private static Version GetCurrentRaMetricsVersion()
        {
            return RaMetricsVersion;
        }

        private IContextCreationPolicy<IAicSnapshotCollector, HostItemKey, CollectConfiguration, ICollectStatus, IItemSnapshotPathProvider, CancellationToken> CreationTaskAicCollectorFactory(IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> aicRightsMap)
        {
            // Each AIC collector gets a new usage statistics consumer for this container and a
            // risk indexer factory bound to its item key and the rights map. Its log output goes
            // to the AIC collect log.
            return new ContextCreationPolicyAdapter<IAicSnapshotCollector, HostItemKey, CollectConfiguration, ICollectStatus, IItemSnapshotPathProvider, CancellationToken>((itemKey, configuration, collectStatus, snapshotPathProvider, cancellationToken) =>
                CreateItemCollector(
                    itemKey,
                    configuration,
                    collectStatus,
                    new CollectUsageStatisticsConsumer(_container),
                    snapshotPathProvider,
                    CreateAicRiskIndexerFactory(aicRightsMap, itemKey),
                    LogHelper.AicCollectLog,
                    cancellationToken));
        }

        private IContextCreationPolicy<ISnapshotCollector, HostItemKey, CollectConfiguration, ICollectStatus, IItemSnapshotPathProvider, CancellationToken> CreationTaskSnapshotCollectorFactory()
        {
            // Each SIT collector gets a new usage statistics consumer for this container and the
            // SIT risk indexer factory. Its log output goes to the collect log.
            return new ContextCreationPolicyAdapter<ISnapshotCollector, HostItemKey, CollectConfiguration, ICollectStatus, IItemSnapshotPathProvider, CancellationToken>(
                (itemKey, configuration, collectStatus, snapshotPathProvider, cancellationToken) =>
                    CreateItemCollector(
                        itemKey,
                        configuration,
                        collectStatus,
                        new CollectUsageStatisticsConsumer(_container),
                        snapshotPathProvider,
                        CreateSharedRiskIndexerFactory(),
                        LogHelper.CollectLog,
                        cancellationToken));
        }

        private IContextCreationPolicy<IStatisticsCollector, HostItemKey, CollectConfiguration, ICollectUsageStatisticsConsumer, CancellationToken> CreationTaskStatisticsCollectorFactory()
        {
            // These stubs are created once and shared by every statistics collector this factory
            // produces. The collect status and snapshot path arguments are therefore the same
            // objects each time.
            ItemSnapshotPathProviderStub collectSnapshotPathProvider = new ItemSnapshotPathProviderStub();
            CollectStatusStub collectStatus = new CollectStatusStub();

            // The statistics consumer comes from the caller, not from the factory, unlike in the
            // SIT and AIC collector factories.
            return new ContextCreationPolicyAdapter<IStatisticsCollector, HostItemKey, CollectConfiguration, ICollectUsageStatisticsConsumer, CancellationToken>((itemKey, configuration, statisticsConsumer, cancellationToken) =>
                CreateItemCollector(
                    itemKey,
                    configuration,
                    collectStatus,
                    statisticsConsumer,
                    collectSnapshotPathProvider,
                    CreateSharedRiskIndexerFactory(),
                    LogHelper.CollectLog,
                    cancellationToken));
        }

        private static ISitCollector CreateItemCollector(
            HostItemKey itemKey,
            CollectConfiguration configuration,
            ICollectStatus collectStatus,
            ICollectUsageStatisticsConsumer statisticsConsumer,
            IItemSnapshotPathProvider snapshotPathProvider,
            IContextCreationPolicy<IRiskIndexer, ICreationPolicy<ISnapshotReader>, ICreationPolicy<ISnapshotWriter>> riskIndexerFactory,
            ILog log,
            CancellationToken cancellationToken)
        {
            // The consumer factory maps a folder and file name to an archive snapshot writer. The
            // collector factory delegates to CollectHelper.
            ContextCreationPolicyAdapter<ICollectConsumer, string, string> collectConsumerFactory =
                new ContextCreationPolicyAdapter<ICollectConsumer, string, string>(CreateCollectConsumer);
            ContextCreationPolicyAdapter<ISitCollector, HostItemKey, CollectConfiguration, ICollectConsumer, ICollectStatus, ICollectUsageStatisticsConsumer, ILog, CancellationToken> sitCollectorFactory =
                new ContextCreationPolicyAdapter<ISitCollector, HostItemKey, CollectConfiguration, ICollectConsumer, ICollectStatus, ICollectUsageStatisticsConsumer, ILog, CancellationToken>(CreateSitCollector);

            // ItemCollector receives factories rather than instances, so it decides when the
            // collect consumer, risk indexer and SIT collector are created.
            return new ItemCollector(
                itemKey,
                configuration,
                collectStatus,
                statisticsConsumer,
                snapshotPathProvider,
                collectConsumerFactory,
                riskIndexerFactory,
                sitCollectorFactory,
                log,
                cancellationToken);
        }

        private IContextCreationPolicy<IRiskIndexer, ICreationPolicy<ISnapshotReader>, ICreationPolicy<ISnapshotWriter>> CreateAicRiskIndexerFactory(IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> aicRightsMap, HostItemKey itemKey)
        {
            // The item key and rights map are captured, so each indexer built from the reader and
            // writer factories is tied to that one item.
            return new ContextCreationPolicyAdapter<IRiskIndexer, ICreationPolicy<ISnapshotReader>, ICreationPolicy<ISnapshotWriter>>((snapshotReaderFactory, snapshotWriterFactory) =>
                CreateAicRiskIndexer(snapshotReaderFactory, snapshotWriterFactory, itemKey, aicRightsMap));
        }

        private IContextCreationPolicy<IRiskIndexer, ICreationPolicy<ISnapshotReader>, ICreationPolicy<ISnapshotWriter>> CreateSharedRiskIndexerFactory()
        {
            // A method group: the same SIT indexer construction serves both SIT and statistics
            // collectors.
            return new ContextCreationPolicyAdapter<IRiskIndexer, ICreationPolicy<ISnapshotReader>, ICreationPolicy<ISnapshotWriter>>(CreateRiskIndexer);
        }

        private IContextProvider<HostItemKey, IItemSnapshotPathProvider> CreateItemSnapshotPathProvider(IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager, SnapshotType snapshotType)
        {
            // A new provider is created on each call; the snapshot type selects SIT or AIC paths.
            return new ContainerSnapshotPathProvider(configurationManager, snapshotType);
        }

        private static ICollectConsumer CreateCollectConsumer(string folderPath, string fileName)
        {
            // Each call creates a new archive snapshot writer for the given folder and file and
            // adapts it to ICollectConsumer.
            return new CollectConsumerAdapter(Snapshot.Factory.GetNewArchiveSnapshotWriter(folderPath, fileName));
        }

        private static ICreationPolicy<ICollectUsageStatisticsConsumer> CreateSitCollectUsageStatisticsConsumer(Guid container)
        {
            // Each Create yields a new consumer bound to the given container.
            return new CreationPolicyAdapter<ICollectUsageStatisticsConsumer>(() => new CollectUsageStatisticsConsumer(container));
        }

        private static IRiskIndexer CreateRiskIndexer(ICreationPolicy<ISnapshotReader> snapshotReaderFactory, ICreationPolicy<ISnapshotWriter> snapshotWriterFactory)
        {
            // SIT variant: a SnapshotRiskExpertFactory is created per snapshot reader, and both
            // boolean options are false. The strategy factory's Create produces the indexer.
            return new RiskStrategyFactory(
                snapshotReaderFactory,
                snapshotWriterFactory,
                new ContextCreationPolicyAdapter<IRiskExpertFactory, ISnapshotReader>(snapshotReader => new SnapshotRiskExpertFactory(snapshotReader)),
                false,
                false).Create();
        }

        private static IRiskIndexer CreateAicRiskIndexer(
            ICreationPolicy<ISnapshotReader> snapshotReaderFactory,
            ICreationPolicy<ISnapshotWriter> snapshotWriterFactory,
            HostItemKey itemKey,
            IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> aicRightsMap)
        {
            // AIC variant: the expert factory is bound to the item key and rights map, and both
            // boolean options are true. Its logger is set to the AIC risk log path before Create
            // runs.
            IRiskIndexer riskIndexer = new RiskStrategyFactory(
                snapshotReaderFactory,
                snapshotWriterFactory,
                new ContextCreationPolicyAdapter<IRiskExpertFactory, ISnapshotReader>(
                    r => new AicSnapshotRiskExpertFactory(r, itemKey, aicRightsMap)),
                true,
                true)
            { Logger = LogManager.GetLogger(AicLoggerPath.RiskAicLogPath) }.Create();

            return riskIndexer;
        }

        private static ISitCollector CreateSitCollector(
            HostItemKey itemKey,
            CollectConfiguration collectConfiguration,
            ICollectConsumer collectConsumer,
            ICollectStatus collectStatus,
            ICollectUsageStatisticsConsumer statisticsConsumer,
            ILog log,
            CancellationToken cancellationToken)
        {
            // Thin delegate. Which collector is chosen for the item is left to CollectHelper.
            return CollectHelper.GetCollector(
                itemKey,
                collectConfiguration,
                collectConsumer,
                collectStatus,
                statisticsConsumer,
                log,
                cancellationToken);
        }

        private static ILockPolicy CreateStatusFileLockPolicy()
        {
            // Same lock name as the one GetStatusProvider uses when reading status.
            return new MutexLockPolicy(StatusFileLockPolicyName);
        }

        private static ILockPolicy CreateAicStatusFileLockPolicy()
        {
            // Separate lock name for the AIC status file, used only by the AIC status chain.
            return new MutexLockPolicy(AicStatusFileLockPolicyName);
        }

        /// <summary>
        /// Create product information instance.
        /// </summary>
        /// <returns>Return product information instance.</returns>
        private static IProductInfo GetProductInfo()
        {
            // Every call reads ProductInfo.Get(); the static lock names above were built from the
            // same source.
            return ProductInfo.Get();
        }

        /// <summary>
        /// Create database facade.
        /// </summary>
        /// <returns>Return database facade instance.</returns>
        private static IDatabaseFacade CreateDatabaseFacade(
            IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containersConfigurationProvider,
            IProvider<CommonConfiguration> commonConfigurationProvider,
            IProvider<ContainerConfiguration> currentContainerConfigurationProvider,
            IProvider<IContainerSessionsExtended> containerSessionsExtendedProvider,
            IProvider<IContainerSessionsExtended> aicContainerSessionsExtendedProvider,
            IProvider<IContainerSessions> containerSessionsProvider,
            ICommonStatus commonStatus,
            ImpersonationCache impersonationCache,
            IBulkManager<BulkInitContext> bulkManager,
            ZeroSessionSnapshotsSynchronizer uploadController,
            AicSessionSnapshotsSynchronizer aicSessionUploadController,
            IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> aicRightsMap,
            CollectionDataStorage dataStorage,
            CollectionDataStorage aicDataStorage,
            IProductInfo productInfo,
            CancellationToken cancellationToken,
            Guid container,
            IRefreshableProvider<bool> isRiskAssessmentAllowed)
        {
            // The facade's impersonation provider is the shared cache wrapped in a cancellation
            // decorator. It is given one-minute timeouts and the risk assessment permission
            // provider.
            return new Ellavan.O365.Spa.Sit.Database.DatabaseFacade(
                CreateParameters(
                    containersConfigurationProvider,
                    commonConfigurationProvider,
                    currentContainerConfigurationProvider,
                    containerSessionsExtendedProvider,
                    aicContainerSessionsExtendedProvider,
                    containerSessionsProvider,
                    commonStatus,
                    CreateDatabaseImpersonationCache(impersonationCache),
                    bulkManager,
                    uploadController,
                    aicSessionUploadController,
                    aicRightsMap,
                    dataStorage,
                    aicDataStorage,
                    productInfo,
                    cancellationToken,
                    container),
                CreateTimeouts(), isRiskAssessmentAllowed);
        }

        /// <summary>
        /// Create parameters instance.
        /// </summary>
        /// <returns>Return instance of parameters.</returns>
        private static Ellavan.O365.Spa.Sit.Database.Parameters CreateParameters(
            IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containersConfigurationProvider,
            IProvider<CommonConfiguration> commonConfigurationProvider,
            IProvider<ContainerConfiguration> currentContainerConfigurationProvider,
            IProvider<IContainerSessionsExtended> containerSessionsExtendedProvider,
            IProvider<IContainerSessionsExtended> aicContainerSessionsExtendedProvider,
            IProvider<IContainerSessions> containerSessionsProvider,
            ICommonStatus commonStatus,
            IContextProvider<string, string, string, ImpersonationToken> impersonationTokenProvider,
            IBulkManager<BulkInitContext> bulkManager,
            ZeroSessionSnapshotsSynchronizer uploadController,
            AicSessionSnapshotsSynchronizer aicSessionUploadController,
            IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> aicRightsMap,
            CollectionDataStorage dataStorage,
            CollectionDataStorage aicDataStorage,
            IProductInfo productInfo,
            CancellationToken cancellationToken,
            Guid container)
        {
            // Each call creates a new monitor lock, maintainer, impersonation runner, scheduler
            // and logger. Both session import handler factories use the same container id and
            // common status.
            return new Ellavan.O365.Spa.Sit.Database.Parameters(
                container,
                currentContainerConfigurationProvider,
                containersConfigurationProvider,
                containerSessionsExtendedProvider,
                aicContainerSessionsExtendedProvider,
                containerSessionsProvider,
                CreateDatabaseMaintainer(productInfo),
                CreateDatabaseImpersonationContextRunner(impersonationTokenProvider),
                bulkManager,
                uploadController,
                aicSessionUploadController,
                aicRightsMap,
                new MonitorResourceLock(),
                dataStorage,
                aicDataStorage,
                CreateSessionImportHandlerFactory(container, commonStatus),
                CreateHistoricalSessionImportHandlerFactory(container, commonStatus),
                CreateDatabaseContextLockProviderCreationPolicy(commonConfigurationProvider, productInfo),
                CreateTaskScheduler(),
                productInfo,
                cancellationToken,
                CreateLoggerForSit());
        }

        /// <summary>
        /// Create database maintainer.
        /// </summary>
        /// <param name="productInfo">The product info</param>
        /// <returns>Return database maintainer instance.</returns>
        private static IDatabaseMaintainer CreateDatabaseMaintainer(IProductInfo productInfo)
        {
            // An in-memory maintainer wrapped with its own monitor lock; the product info argument
            // is not read here.
            return new DatabaseMaintainerThreadSafeDecorator(new InMemoryDatabaseMaintainer(_log), new MonitorResourceLock());
        }

        /// <summary>
        /// Create instance for database context runner with impersonation.
        /// </summary>
        /// <param name="impersonationTokenProvider">The impersonation token provider.</param>
        /// <returns>Return instance of database context runner with impersonation.</returns>
        private static IImpersonationContextRunner CreateDatabaseImpersonationContextRunner(IContextProvider<string, string, string, ImpersonationToken> impersonationTokenProvider)
        {
            // Runs database work under tokens from the given provider, which here is the
            // cancellation-decorated impersonation cache.
            return new ImpersonationContextRunner(impersonationTokenProvider);
        }

        /// <summary>
        /// Create manager of bulk operation.
        /// </summary>
        /// <param name="productInfo">The product info.</param>
        /// <returns>Return manager of bulk operation instance.</returns>
        private static InterprocessBulkDataManager<BulkInitContext> CreateBulkManager(IProductInfo productInfo)
        {
            // The bulk data name includes the audit system id, and the file accessor is
            // recreatable.
            return new InterprocessBulkDataManager<BulkInitContext>(BulkManagerDataName, CreateBulkManagerFileAccessor(productInfo));
        }

        /// <summary>
        /// Create file accessor for bulk manager.
        /// </summary>
        /// <param name="productInfo">The product info.</param>
        /// <returns>Return file accessor for bulk manager instance.</returns>
        private static IPersistentKeyedCollection<BulkInitContext, List<Guid>> CreateBulkManagerFileAccessor(IProductInfo productInfo)
        {
            // The storage file name comes from the product configuration and is reused for every
            // recreated accessor.
            string bulkManagerFileName = ProductConfigurationHelper.GetHostSitBulkManagerStorageFileName(productInfo);
            CreationPolicyAdapter<IPersistentKeyedCollection<BulkInitContext, List<Guid>>> fileAccessorCreationPolicy =
                new CreationPolicyAdapter<IPersistentKeyedCollection<BulkInitContext, List<Guid>>>(() => CreateBulkManagerFileAccessor(bulkManagerFileName));

            // The recreate decorator gets the first accessor, the policy and the file name.
            // Recreated accessors call the string overload, which builds a new lock policy with
            // the same name.
            return new PersistentKeyedCollectionRecreateDecorator<BulkInitContext, List<Guid>>(fileAccessorCreationPolicy.Create(), fileAccessorCreationPolicy, bulkManagerFileName);
        }

        /// <summary>
        /// Create file accessor for bulk manager.
        /// </summary>
        /// <param name="bulkManagerFileName">The bulk manager file name.</param>
        /// <returns>Return file accessor for bulk manager instance.</returns>
        private static PersistentDictionary<BulkInitContext, List<Guid>> CreateBulkManagerFileAccessor(string bulkManagerFileName)
        {
            Version version = GetCurrentBulkManagerVersion();

            // Version 1.0, both boolean options true, and a new MutexLockPolicy on each call,
            // always under BulkManagerFileLockPolicyName.
            return PersistentCollectionsFactory.GetPersistentDictionary<BulkInitContext, List<Guid>>(
                bulkManagerFileName,
                version,
                true,
                true,
                new MutexLockPolicy(BulkManagerFileLockPolicyName));
        }

        /// <summary>
        /// Create session import handler factory.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="commonStatus">The container common status.</param>
        /// <returns>Return session import handler factory instance.</returns>
        private static IContextCreationPolicy<ISessionImportHandler, IEnumerable<HostItemKey>> CreateSessionImportHandlerFactory(Guid container, ICommonStatus commonStatus)
        {
            // Zero-session imports are handled per container and recorded into the given common
            // status.
            return new ZeroSessionImportHandlerFactory(container, commonStatus);
        }

        private static IContextCreationPolicy<ISessionImportHandler, DateTime, IEnumerable<HostItemKey>> CreateHistoricalSessionImportHandlerFactory(Guid container, ICommonStatus commonStatus)
        {
            // Historical imports also take a DateTime along with the item keys.
            return new HistoricalSessionImportHandlerFactory(container, commonStatus);
        }

        private static IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> CreateDatabaseContextLockProviderCreationPolicy(
            IProvider<CommonConfiguration> commonConfigurationProvider,
            IProductInfo productInfo)
        {
            // Only SessionImport is given an explicit lock status, Instance. How other operations
            // are treated is decided inside DatabaseContextLockProvider.
            var operationWithLockStatus = new Dictionary<DbOperation, LockStatus>();

            operationWithLockStatus.Add(DbOperation.SessionImport, LockStatus.Instance);

            var lockStatusWithPolicy = new Dictionary<LockStatus, IContextLockPolicy<DbKey>>();

            // Three lock statuses map to three policies: an idle lock, an in-process monitor lock,
            // and an instance lock built on a named mutex policy.
            lockStatusWithPolicy.Add(LockStatus.Idle, new IdleContextLock<DbKey>());
            lockStatusWithPolicy.Add(LockStatus.Locked, new MonitorResourceContextLock<DbKey>());
            lockStatusWithPolicy.Add(LockStatus.Instance, CreateInstanceContextLock(productInfo));

            // The common configuration provider is passed along with both maps, so the lock
            // provider can consult configuration when choosing a policy.
            return new DatabaseContextLockProvider(
                commonConfigurationProvider,
                operationWithLockStatus,
                lockStatusWithPolicy);
        }

        private static IContextLockPolicy<DbKey> CreateInstanceContextLock(IProductInfo productInfo)
        {
            // The instance lock wraps a MutexLockPolicy named DatabaseInstanceContextLockName. The
            // product info argument is not read.
            return new InstanceContextLock<DbKey>(new MutexLockPolicy(DatabaseInstanceContextLockName));
        }

        /// <summary>
        /// Create scheduler of task.
        /// </summary>
        /// <returns>Return instance of scheduler.</returns>
        private static ITaskScheduler<DatabaseFacade.TaskContext> CreateTaskScheduler()
        {
            // A timer-based scheduler for the database facade's task contexts; a new one is made
            // for each start.
            return new TimerTaskScheduler<DatabaseFacade.TaskContext>();
        }

        private static ILog CreateLoggerForSit()
        {
            // The logger is named after the DatabaseFacade type, so facade logging appears under
            // that category.
            return LogManager.GetLogger<Ellavan.O365.Spa.Sit.Database.DatabaseFacade>();
        }

        /// <summary>
        /// Create timeouts instance.
        /// </summary>
        /// <returns>Return timeouts instance.</returns>
        private static Timeouts CreateTimeouts()
        {
            // One minute is the only value given to Timeouts.
            return new Timeouts(TimeSpan.FromMinutes(1d));
        }

        private static CollectionDataStorage CreateCollectionDataStorage(IPersistentKeyedCollection<Guid, CollectionData> collectionDataStorage, Guid container)
        {
            // Wrapping order, innermost first: the raw file collection, a dictionary decorator, a
            // context decorator scoped to the container, then a new monitor lock.
            return new CollectionDataStorage(
                new ContextStorageDecorator<Guid, CollectionData>(
                    new PersistantDictionaryDecorator<Guid, CollectionData>(collectionDataStorage), container),
                new MonitorResourceLock());
        }

        private static IPersistentKeyedCollection<Guid, CollectionData> CreateCollectionDataStorage(IProductInfo productInfo)
        {
            // The SIT collection file name comes from the product configuration, separate from the
            // AIC file.
            string collectionDataFileName = ProductConfigurationHelper.GetHostSitCollectionDataFileName(productInfo);
            CreationPolicyAdapter<IPersistentKeyedCollection<Guid, CollectionData>> fileAccessorCreationPolicy =
                new CreationPolicyAdapter<IPersistentKeyedCollection<Guid, CollectionData>>(() => CreateDataFileAccessor(collectionDataFileName));

            // Recreation goes through CreateDataFileAccessor, which builds a new lock policy each
            // time, always under CollectionDataLockPolicyName.
            return new PersistentKeyedCollectionRecreateDecorator<Guid, CollectionData>(fileAccessorCreationPolicy.Create(), fileAccessorCreationPolicy, collectionDataFileName);
        }

        /// <summary>
        /// Create file accessor for collection data.
        /// </summary>
        /// <param name="collectionDataFileName">The collection data file name.</param>
        /// <returns>Return file accessor for collection data instance.</returns>
        private static PersistentDictionary<Guid, CollectionData> CreateDataFileAccessor(string collectionDataFileName)
        {
            Version version = GetCurrentCollectionDataVersion();
            // A new lock policy is created on each call, but always under the same name.
            ILockPolicy lockPolicy = CreateCollectionDataLockPolicy();

            return PersistentCollectionsFactory.GetPersistentDictionary<Guid, CollectionData>(
                collectionDataFileName,
                version,
                true,
                true,
                lockPolicy);
        }

        private static IPersistentKeyedCollection<Guid, CollectionData> CreateAicCollectionDataStorage(IProductInfo productInfo)
        {
            string collectionDataFileName = ProductConfigurationHelper.GetHostAicCollectionDataFileName(productInfo);
            Version version = GetCurrentCollectionDataVersion();
            ILockPolicy lockPolicy = CreateAicCollectionDataLockPolicy();
            // For AIC, the version and lock policy are captured once, so every recreated
            // dictionary reuses the same lock policy instance, unlike the SIT path.
            CreationPolicyAdapter<IPersistentKeyedCollection<Guid, CollectionData>> fileAccessorCreationPolicy =
                new CreationPolicyAdapter<IPersistentKeyedCollection<Guid, CollectionData>>(() => PersistentCollectionsFactory.GetPersistentDictionary<Guid, CollectionData>(
                    collectionDataFileName,
                    version,
                    true,
                    true,
                    lockPolicy));

            return new PersistentKeyedCollectionRecreateDecorator<Guid, CollectionData>(fileAccessorCreationPolicy.Create(), fileAccessorCreationPolicy, collectionDataFileName);
        }

        /// <summary>
        /// Create lock policy for collection data operations.
        /// </summary>
        /// <returns>Return instance of lock policy.</returns>
        private static ILockPolicy CreateCollectionDataLockPolicy()
        {
            return new MutexLockPolicy(CollectionDataLockPolicyName);
        }

        private static ILockPolicy CreateAicCollectionDataLockPolicy()
        {
            return new MutexLockPolicy(AicCollectionDataLockPolicyName);
        }

        /// <summary>
        /// Create impersonation cache.
        /// </summary>
        /// <returns>Return instance of impersonation cache.</returns>
        private static ImpersonationCache CreateImpersonationCache()
        {
            // The cache gets its own monitor lock and the class logger.
            return new ImpersonationCache(new MonitorResourceLock(), _log);
        }

        /// <summary>
        /// Create impersonation token provider
        /// </summary>
        /// <param name="impersonationCache"></param>
        /// <returns>Return instance of impersonation token provider with cancellation decorator.</returns>
        private static IContextProvider<string, string, string, ImpersonationToken> CreateDatabaseImpersonationCache(ImpersonationCache impersonationCache)
        {
            // Only the database facade path gets the cancellation decorator; remote collector
            // sessions use the cache directly.
            return new ImpersonationTokenProviderCancellationDecorator(impersonationCache);
        }

        /// <summary>
        /// Create configuration provider.
        /// </summary>
        /// <returns>Return instance of configuration provider.</returns>
        private static IConfigurationProvider CreateConfigurationProvider(IConfigurationNodesHolder configurationNodesHolder)
        {
            // The configuration provider is derived from the initialization data's configuration
            // nodes holder.
            return ConfigurationProviderFactory.GetConfigurationProvider(configurationNodesHolder);
        }

        /// <summary>
        /// Create provider of current container configuration.
        /// </summary>
        /// <param name="containersConfigurationProvider">The containers configuration provider.</param>
        /// <param name="container">Container id.</param>
        /// <returns>Return instance of container's configuration provider.</returns>
        private static IProvider<ContainerConfiguration> CreateCurrentContainerConfigurationProvider(
            IProvider<Dictionary<Guid, ContainerConfiguration>> containersConfigurationProvider, Guid container)
        {
            // Looked up on every Get with no caching. If the current container is missing from the
            // dictionary, the indexer throws KeyNotFoundException.
            return new ProviderFunction<ContainerConfiguration>(() => containersConfigurationProvider.Get()[container]);
        }

        /// <summary>
        /// Create containers sessions extended provider
        /// </summary>
        /// <param name="container"></param>
        /// <param name="collectorSessionsExtendedProvider">Provider for create instance of collector sessions extended interface.</param>
        /// <returns>Return extended container sessions provider instance.</returns>
        private static IProvider<IContainerSessionsExtended> CreateContainerSessionsExtendedProvider(Guid container, IProvider<ICollectorSessionsExtended> collectorSessionsExtendedProvider)
        {
            // Each adapter is wrapped with its own new MonitorResourceLock, so locks are not
            // shared between providers.
            return new ProviderThreadSafeDecorator<IContainerSessionsExtended>(
                new ContainerSessionsExtendedProviderAdapter(container, collectorSessionsExtendedProvider),
                new MonitorResourceLock());
        }

        /// <summary>
        /// Create provider of collector sessions extended interface.
        /// </summary>
        /// <param name="dataFolder">Path to local folder where stored information about container's sessions.</param>
        /// <returns>Return provider instance.</returns>
        private static IRefreshableProvider<ICollectorSessionsExtended> CreateCollectorSessionsExtendedProvider(string dataFolder)
        {
            // A cache decorator over a refreshable provider. Each creation reads the local catalog
            // from dataFolder through CatalogFactory.
            return new RefreshableProviderCacheDecorator<ICollectorSessionsExtended>(new CreationPolicyRefreshableProvider<ICollectorSessionsExtended>(CreationPolicyFactory.Create<ICollectorSessionsExtended>(
                    () => CreateLocalCollectorSessions(dataFolder))));
        }

        /// <summary>
        /// Create collector sessions extended instance.
        /// </summary>
        /// <param name="dataFolder">Path to local folder where stored information about container's sessions.</param>
        /// <returns>Return collector sessions extended instance.</returns>
        private static ICollectorSessionsExtended CreateLocalCollectorSessions(string dataFolder)
        {
            return CatalogFactory.GetLocalCollectorSessions(dataFolder);
        }

        private static IProvider<IContainerSessions> CreateContainerSessionsProvider(Guid container, IProvider<ICollectorSessions> collectorSessionsProvider)
        {
            return new ProviderThreadSafeDecorator<IContainerSessions>(
                new ContainerSessionsProviderAdapter(container, collectorSessionsProvider),
                new MonitorResourceLock());
        }

        /// <summary>
        /// Create provider of collector sessions
        /// </summary>
        /// <param name="productInfo">The product info.</param>
        /// <param name="commonConfigurationProvider">Common configuration provider.</param>
        /// <param name="impersonationCache"></param>
        /// <returns>Return provider instance.</returns>
        private static IRefreshableProvider<ICollectorSessions> CreateCollectorSessionsProvider(IProductInfo productInfo, IProvider<CommonConfiguration>
            commonConfigurationProvider, ImpersonationCache impersonationCache)
        {
            // The common configuration is read when a remote sessions object is created, not when
            // this provider is built.
            return new RefreshableProviderCacheDecorator<ICollectorSessions>(new CreationPolicyRefreshableProvider<ICollectorSessions>(CreationPolicyFactory.Create<ICollectorSessions>(() => CreateRemoteCollectorSessions(productInfo, commonConfigurationProvider, impersonationCache))));
        }

        /// <summary>
        /// Create collector sessions instance.
        /// </summary>
        /// <param name="productInfo">The product info.</param>
        /// <param name="commonConfigurationProvider">Common configuration provider.</param>
        /// <param name="impersonationCache"></param>
        /// <returns>Return collector sessions instance.</returns>
        private static ICollectorSessions CreateRemoteCollectorSessions(IProductInfo productInfo, IProvider<CommonConfiguration> commonConfigurationProvider, ImpersonationCache impersonationCache)
        {
            // Reads the configuration at call time and passes it with the product info and the
            // shared impersonation cache.
            return CatalogFactory.GetRemoteCollectorSessions(productInfo, commonConfigurationProvider.Get(), impersonationCache);
        }

        private static IContextCreationPolicy<ICollectStatus, HostItemKey> CreateCollectStatusContextCreationPolicy(ICommonStatus commonStatus)
        {
            // The item status is fetched from commonStatus on every Create and wrapped in a
            // collect adapter.
            return ContextCreationPolicyFactory.Create<ICollectStatus, HostItemKey>(itemKey =>
                new CommonStatusCollectAdapter(commonStatus.GetItemStatus(itemKey)));
        }

        private static IProvider<StateInTimeUIManagerFacade> CreateStateInTimeUIManagerFacade(string containerServiceId, Func<Guid, IHistoricalSessionsUploader> getUploadSessionController, IProvider<ICollectorSessions> collectorSessionsProvider)
        {
            // The facade instance is built on the first Get.
            return new LazyInitializationProvider<StateInTimeUIManagerFacade>(() =>
                CreateStateInTimeUIManagerFacadeInstance(containerServiceId, getUploadSessionController, collectorSessionsProvider));
        }

        private static ILockPolicy CreateDatabaseLockPolicy()
        {
            return new MutexLockPolicy(DatabaseLockPolicyName);
        }

        private static ILockPolicy CreateDatabaseContainersConfigurationLockPolicy()
        {
            // A named lock for the containers configuration, passed to Parameters alongside the
            // database lock.
            return new MutexLockPolicy(DatabaseContainersConfigurationLockPolicyName);
        }

        private static IProvider<IEnumerable<HostItemKey>> CreateFailedItemsProvider(string hostId, IStatusProvider statusProvider)
        {
            // Queried again on every Get, so the failed items reflect the status provider at that
            // moment.
            return new ProviderFunction<IEnumerable<HostItemKey>>(() => statusProvider.GetFailedItems(hostId));
        }

        private static StateInTimeUIManagerFacade CreateStateInTimeUIManagerFacadeInstance(string containerServiceId, Func<Guid, IHistoricalSessionsUploader> getUploadSessionController, IProvider<ICollectorSessions> collectorSessionsProvider)
        {
            ILog logger = LogManager.GetLogger<StateInTimeUIManagerFacade>();
            // Sets a static log action on CancellationTokenSourceAdapter. It applies process-wide,
            // and each facade creation overwrites it with its own logger.
            CancellationTokenSourceAdapter.LogAction = message => logger.Info(message);

            // Two resource strings supply the failure and partial-error messages for historical
            // session imports.
            return new StateInTimeUIManagerFacade(
                containerServiceId,
                ProductInfo.isForTeams,
                logger,
                getUploadSessionController,
                collectorSessionsProvider,
                Resources.ImportHistoricalSessionToDatabaseFailed,
                Resources.ImportHistoricalSessionToDatabaseHasSomeErrors);
        }

        private static ZeroSessionSnapshotsSynchronizer CreateZeroSessionSnapshotsSynchronizer()
        {
            return new ZeroSessionSnapshotsSynchronizer();
        }

        private static AicSessionSnapshotsSynchronizer CreateAicSessionSnapshotsSynchronizer()
        {
            return new AicSessionSnapshotsSynchronizer();
        }

        private static ITaskExecutor<HostItemKey> CreateUploadTaskExecutor()
        {
            // A new thread-pool executor for upload tasks keyed by item, created for each start.
            return new ThreadPoolTaskExecutor<HostItemKey>();
        }

        private static ITaskExecutor<ContainerTaskManager.Context> CreateUpdateSessionDataTaskExecutor()
        {
            return new ThreadPoolTaskExecutor<ContainerTaskManager.Context>();
        }

        private static ITaskScheduler<ContainerTaskManager.Context> CreateUpdateSessionDataScheduler()
        {
            // A timer scheduler for update-session-data tasks, paired with the executor above.
            return new TimerTaskScheduler<ContainerTaskManager.Context>();
        }

        private static TimeSpan GetStopTimeout()
        {
            // Returns the five-second StopTimeout used by Dispose.
            return StopTimeout;
        }

        private static Version GetCurrentBulkManagerVersion()
        {
            // Version 1.0 for the bulk manager file, read on each file accessor creation.
            return BulkManagerVersion;
        }

        private static Version GetCurrentCollectionDataVersion()
        {
            // Version 1.0 shared by the SIT and AIC collection data files.
            return CollectionDataVersion;
        }
    }
}
