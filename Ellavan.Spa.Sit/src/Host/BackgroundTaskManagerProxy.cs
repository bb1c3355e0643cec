/*
 * Runs the host's background work. When the base task manager starts, StartTaskCore builds an
 * inner BackgroundTaskManager from a fixed set of host tasks, thread-pool executors, a timer
 * scheduler and a lazily built Parameters bundle, then starts it. GetParameters wires the shared
 * services: configuration, impersonation cache, status, collector sessions, collection data, a
 * license-driven risk-assessment flag and the database facade factory. It builds them from
 * initialization data that is created only when the parameters are first requested. Each container
 * gets its own database facade from a closure that narrows the shared providers to that
 * container's Guid. The forwarding calls do nothing until the inner manager exists.
 */
namespace Ellavan.Spa.Sit.Host
{
	using Ellavan.Common.SitLib.Upload.Importer;
	using Ellavan.Spa.Common;
	using Ellavan.Spa.Common.Core;
	using Ellavan.Spa.Common.Core.Configurations;
	using Ellavan.Spa.Common.Core.License;
	using Ellavan.Spa.Common.Core.Logging;
	using Ellavan.Spa.Common.Core.Storage;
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
	using Ellavan.Spa.Common.Sit.Deprecated;
	using Ellavan.Spa.Common.Sit.Deprecated.Adapter;
	// The Deprecated adapter of the same name is visible here too; the configuration class is meant.
	using ContainerConfiguration = Ellavan.Spa.Common.Sit.Config.ContainerConfiguration;
	using Ellavan.Spa.Common.Sit.RiskAssessmentService;
	using Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage;
	using Ellavan.Spa.Common.Sit.StatusStorage;
	using Ellavan.Spa.Common.Sit.Task.Container;
	using Ellavan.Spa.Common.Sit.Task.Executor;
	using Ellavan.Spa.Common.Sit.Task.Scheduler;
	using Ellavan.Spa.Common.Sit.Task.Status;
	using Ellavan.Spa.Common.Sit.UI;
	using Ellavan.Spa.Sit.Config;
	using Ellavan.Spa.Sit.Database;
	using Ellavan.Spa.Sit.Properties;
	using Ellavan.Spa.Sit.RiskAssessmentService;
	using System;
	using System.Collections.Generic;
	using ILog = global::Common.Logging.ILog;
	using LogManager = global::Common.Logging.LogManager;

	/// <summary>
	/// Proxy between the host and the inner manager created in StartTaskCore; the base class
	/// supplies the CancellationToken shared by every object built here.
	/// </summary>
	public class BackgroundTaskManagerProxy : Ellavan.Spa.Common.Core.Tasks.BackgroundTaskManager, IHostBackgroundTaskManager
	{
		#region Fields

		/// <summary>
		/// Called once per GetParameters run, so initialization data is produced only when the
		/// parameters provider is first asked for a value.
		/// </summary>
		private readonly ICreationPolicy<IInitializationData> initializationDataFactory;

		/// <summary>
		/// Stays null until StartTaskCore runs; every forwarding member checks it and does nothing
		/// or returns null before then.
		/// </summary>
		private BackgroundTaskManager backgroundTaskManager;

		/// <summary>
		/// Wraps GetParameters. StopTaskCore reads this same provider to reach the risk-assessment
		/// controller that was started while the parameters were built.
		/// </summary>
		private IProvider<Parameters> parametersProvider;

		/// <summary>
		/// Static and assigned inside GetParameters. The static CreateDatabaseFacade reads it, so
		/// the per-container facade creator works only after GetParameters has run.
		/// </summary>
		private static IDatabaseFacadeFactory databaseFacadeFactory;

		/// <summary>
		/// Current version is passed when the collection data file is opened; the major version is
		/// passed for the risk-assessment metrics file. Both are 1.0.
		/// </summary>
		private static readonly Version persistentKeyedCollectionCurrentVersion = new Version(1, 0);
		private static readonly Version persistentKeyedCollectionMajorVersion = new Version(1, 0);

		#endregion

		#region Constructors

		/// <summary>
		/// Runs once per AppDomain, before the first instance is built or any static member is
		/// used, so the snapshot creation policy is registered before any snapshot code here runs.
		/// </summary>
		static BackgroundTaskManagerProxy()
		{
			Ellavan.Spa.Sit.Snapshot.Factory.RegisterSnapshotCreationPolicy();
		}

		public BackgroundTaskManagerProxy(ICreationPolicy<IInitializationData> initializationDataFactory, CancellationToken cancellationToken)
			: base(cancellationToken)
		{
			// Rejects a null factory at construction, naming the parameter, rather than failing
			// later inside GetParameters.
			this.initializationDataFactory = Throw.IfNullElseReturn(initializationDataFactory, "initializationDataFactory");
		}

		#endregion

		#region IHostBackgroundTaskManager members

		public void ClearCaches()
		{
			// The null-conditional call makes a ClearCaches before StartTaskCore a silent no-op;
			// the two collect forwards below behave the same way.
			backgroundTaskManager?.ClearCaches();
		}

		public void CollectFailedItems(Guid container)
		{
			backgroundTaskManager?.CollectFailedItems(container);
		}

		public void CollectSit(string containerId, string itemValue)
		{
			backgroundTaskManager?.CollectSit(containerId, itemValue);
		}

		protected override void StartTaskCore()
		{
			// Only the factory method is stored here; GetParameters runs when the inner manager or
			// StopTaskCore first calls Get on this provider.
			parametersProvider = new LazyInitializationProvider<Parameters>(GetParameters);

			// Host tasks run on a thread pool of HostTask items and are timed by a timer
			// scheduler. Per-container work gets a separate thread-pool executor keyed by
			// container Guid.
			backgroundTaskManager = new BackgroundTaskManager(CreateTasks(),
				parametersProvider,
				CreateTaskExecutor(),
				CreateTaskScheduler(),
				CreateContainerTaskExecutor(),
				CancellationToken);

			// Start is called only after the fields are assigned, so the forwarding members never
			// reach a half-built manager.
			backgroundTaskManager.Start();
		}

		/// <summary>
		/// Lost from the file; written from StartTaskCore: the manager built there is stopped within
		/// the timeout (nothing to stop before start), then the risk-assessment controller that its
		/// parameters started is waited for. It ends on the cancelled token, so the host's close
		/// returns only after it, before the token's source is disposed.
		/// </summary>
		protected override void StopTaskCore(TimeSpan timeout)
		{
			// Stopping before StartTaskCore has run leaves nothing to stop.
			if (backgroundTaskManager == null)
			{
				return;
			}

			backgroundTaskManager.Stop(timeout);
			// The controller was started inside GetParameters, so it is joined after the inner
			// manager stops. Each of the two calls may use the whole timeout, so the total wait
			// can reach twice the timeout.
			parametersProvider.Get().RiskAssessmentServiceProxyController.Join(timeout);
		}

		/// <summary>
		/// Handed as a delegate to the state-in-time UI facade; it returns null for any container
		/// until the inner manager has been created.
		/// </summary>
		private IHistoricalSessionsUploader GetHistoricalSessionUploader(Guid container)
		{
			if (backgroundTaskManager == null)
			{
				return null;
			}

			return backgroundTaskManager.GetContainerHistoricalSessionUploader(container);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Builds every shared service once and packs it into Parameters. The order matters where
		/// one service feeds another; for example, the configuration provider and impersonation
		/// cache must exist before the collector sessions.
		/// </summary>
		private Parameters GetParameters()
		{
			var initializationData = initializationDataFactory.Create();

			// The same configuration provider later serves as the common-configuration provider
			// and as both container-configuration dictionaries.
			var configurationProvider = CreateConfigurationProvider(initializationData.ConfigurationsNodeHolder);
			var impersonationCache = CreateImpersonationCache();

			var dataSetWriterConfigurationFactory = CreateDataSetWriterConfigurationFactory(initializationData.LogWriter);

			// The common status writes through container and item writers handed out by the
			// data-set writer factory created just above.
			var commonStatus = CreateCommonStatus(initializationData.ProductInfo, initializationData.ThrottlingPeriod,
				initializationData.StateInTimeLogEventFactory, initializationData.LogWriter, dataSetWriterConfigurationFactory);

			var logger = CreateLogger();

			var collectorSessionsProvider = CreateCollectorSessions(initializationData.ProductInfo,
				configurationProvider, impersonationCache);

			var statusRegistratorProvider = CreateStatusRegistratorProvider(commonStatus, logger);

			var zeroSessionSnapshotsSynchronizer = CreateZeroSessionSnapshotsSynchronizer();

			var aicSessionSnapshotsSynchronizer = CreateAicSessionSnapshotsSynchronizer();

			var collectionData = CreateCollectionData(initializationData.ProductInfo);

			var licenseManager = initializationData.LicenseManager;

			// Local collector sessions come from the SIT local folder of this product, while the
			// sessions built above are the remote ones.
			var collectorSessionsExtendedProvider = CreateCollectorSessionsExtended(
				ProductConfigurationHelper.GetSitLocalFolderPath(initializationData.ProductInfo));

			// The lambda inside reads the license when the provider creates its value, so the
			// risk-assessment flag follows the license manager rather than being fixed here.
			var riskAssessmentEnabledProvider = CreateRiskAssessmentEnabledProvider(licenseManager);

			// Assigns the static factory before the facade creator below is built; every later
			// CreateDatabaseFacade call goes through this instance.
			databaseFacadeFactory = CreateDatabaseFacadeFactory(zeroSessionSnapshotsSynchronizer,
				aicSessionSnapshotsSynchronizer, CreateBulkManager(), initializationData.ProductInfo, riskAssessmentEnabledProvider, CancellationToken);

			// One lock object is shared by Parameters and, through per-container adapters, by
			// every container's collection-data storage, so both sides lock on the same container
			// Guid.
			var containerLockPolicy = new MonitorResourceContextLock<Guid>();

			// GetHistoricalSessionUploader is passed as a method group and is read lazily, so the
			// UI facade can be built before the inner manager exists.
			var stateInTimeUIManagerFacadeProvider = CreateStateInTimeUIManagerFacadeProvider(initializationData.AuditedSystemId,
				GetHistoricalSessionUploader, collectorSessionsProvider);

			// configurationProvider is passed twice on purpose, for the common and container
			// configuration slots. Calling Get on the UI facade provider builds the facade here,
			// so the display-state callback is bound to that one instance. Building the controller
			// argument also starts the risk-assessment controller.
			return new Parameters(initializationData.ProductInfo,
				licenseManager,
				commonStatus,
				impersonationCache,
				zeroSessionSnapshotsSynchronizer,
				dataSetWriterConfigurationFactory,
				configurationProvider,
				configurationProvider,
				stateInTimeUIManagerFacadeProvider,
				collectorSessionsExtendedProvider,
				collectorSessionsProvider,
				collectionData,
				initializationData.HostConfigurationManager,
				initializationData.StateInTimeServiceFactory,
				initializationData.StatisticsCollectorServiceFactory,
				CreateContainerTaskManagerFactory(),
				CreateRaServiceProxyController(initializationData.ProductInfo, configurationProvider, statusRegistratorProvider,
					CommonConfigurationDefaults.Pattern.RiskAssessmentConfiguration, CancellationToken),
				CreateDatabaseFacadeCreator(configurationProvider, configurationProvider, configurationProvider,
					collectorSessionsExtendedProvider, collectorSessionsProvider, commonStatus, impersonationCache,
					collectionData, containerLockPolicy),
				containerLockPolicy, stateInTimeUIManagerFacadeProvider.Get().UpdateDisplayState,
				CancellationToken);
		}

		/// <summary>
		/// Returns a closure that builds a new facade on every call. For container G, it creates a
		/// configuration provider that indexes the dictionary by G, session providers adapted to G,
		/// and a collection storage locked on G.
		/// </summary>
		private Func<Guid, IDatabaseFacade> CreateDatabaseFacadeCreator(
			IProvider<CommonConfiguration> commonConfigurationProvider,
			IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containerConfigurationsProvider,
			IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> sitContainerConfigurationProvider,
			IRefreshableProvider<ICollectorSessionsExtended> collectorSessionsExtendedProvider,
			IRefreshableProvider<ICollectorSessions> collectorSessionsProvider,
			ICommonStatus commonStatus, ImpersonationCache impersonationCache,
			PersistentDictionary<Guid, CollectionData> collectionData,
			IContextLockPolicy<Guid> containerLockPolicy)
		{
			// The lock adapter binds the shared container lock to this one Guid, so the storage
			// locks only its own container's entry.
			return container => CreateDatabaseFacade(container, commonConfigurationProvider,
				CreateContainerConfigurationProvider(container, containerConfigurationsProvider),
				sitContainerConfigurationProvider,
				CreateContainerSessionsExtended(container, collectorSessionsExtendedProvider),
				CreateContainerSessions(container, collectorSessionsProvider),
				commonStatus, impersonationCache,
				CreateCollectionDataStorage(container, collectionData,
					new MonitorResourceContextLockAdapter<Guid>(containerLockPolicy, container)));
		}

		/// <summary>
		/// Collects facade parameters from the static factory's parts: maintainer, impersonation
		/// runner, import handler factories and database lock provider. It then asks the same
		/// factory for the facade.
		/// </summary>
		private static IDatabaseFacade CreateDatabaseFacade(Guid container,
			IProvider<CommonConfiguration> commonConfigurationProvider,
			IProvider<ContainerConfiguration> containerConfigurationProvider,
			IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> sitContainerConfigurationProvider,
			IProvider<IContainerSessionsExtended> containerSessionsExtendedProvider,
			IProvider<IContainerSessions> containerSessionsProvider, ICommonStatus commonStatus,
			ImpersonationCache impersonationCache,
			CollectionDataStorage collectionDataStorage)
		{
			// Reads the static factory set in GetParameters; calling this earlier dereferences a
			// null field.
			var parameters = databaseFacadeFactory.GetParameters(container, containerConfigurationProvider,
				sitContainerConfigurationProvider,
				containerSessionsExtendedProvider,
				containerSessionsProvider,
				commonStatus,
				databaseFacadeFactory.GetDatabaseMaintainer(),
				databaseFacadeFactory.GetImpersonationContextRunner(impersonationCache), collectionDataStorage,
				databaseFacadeFactory.GetZeroSessionImportHandlerFactory(container, commonStatus),
				databaseFacadeFactory.GetHistoricalSessionImportHandlerFactory(container, commonStatus),
				databaseFacadeFactory.GetDatabaseContextLockProvider(commonConfigurationProvider));

			return databaseFacadeFactory.GetDatabaseFacade(parameters);
		}

		private static IProvider<ContainerConfiguration> CreateContainerConfigurationProvider(Guid container,
			IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containerConfigurationsProvider)
		{
			// The lookup runs on every Get, so it sees refreshed configuration. If the container
			// is missing from the current dictionary, the indexer throws KeyNotFoundException.
			return new ProviderFunction<ContainerConfiguration>(() => containerConfigurationsProvider.Get()[container]);
		}

		private IProvider<IContainerSessionsExtended> CreateContainerSessionsExtended(Guid container,
			IRefreshableProvider<ICollectorSessionsExtended> collectorSessionsExtendedProvider)
		{
			// Each container's extended-sessions provider gets its own monitor lock, so concurrent
			// Get calls for one container are serialized without blocking other containers.
			return new ProviderThreadSafeDecorator<IContainerSessionsExtended>(
				new ContainerSessionsExtendedProviderAdapter(container, collectorSessionsExtendedProvider),
				new MonitorResourceLock());
		}

		private IProvider<IContainerSessions> CreateContainerSessions(Guid container,
			IRefreshableProvider<ICollectorSessions> collectorSessionsProvider)
		{
			// Same pattern as above for the remote sessions of one container, also with a lock of
			// its own.
			return new ProviderThreadSafeDecorator<IContainerSessions>(
				new ContainerSessionsProviderAdapter(container, collectorSessionsProvider),
				new MonitorResourceLock());
		}

		/// <summary>
		/// Layers the shared persistent dictionary behind a decorator and a context view fixed to
		/// this container. The storage then guards that view with the container-bound lock it is
		/// given.
		/// </summary>
		private CollectionDataStorage CreateCollectionDataStorage(Guid container,
			PersistentDictionary<Guid, CollectionData> dataCollection, ILockPolicy lockPolicy)
		{
			var persistantDictionaryDecorator = new PersistantDictionaryDecorator<Guid, CollectionData>(dataCollection);
			var contextStorageDecorator = new ContextStorageDecorator<Guid, CollectionData>(persistantDictionaryDecorator, container);
			return new CollectionDataStorage(contextStorageDecorator, lockPolicy);
		}

		private IDatabaseFacadeFactory CreateDatabaseFacadeFactory(ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer,
			AicSessionSnapshotsSynchronizer aicSessionSnapshotsSynchronizer,
			IBulkManager<BulkInitContext> bulkManager,
			IProductInfo productInfo,
			IRefreshableProvider<bool> riskAssessmentEnabledProvider,
			CancellationToken cancellationToken)
		{
			// The factory receives the shared bulk manager, both snapshot synchronizers, the
			// risk-assessment flag and the host token; the facades it later makes are built from
			// these.
			return new DatabaseFacadeFactory(bulkManager, zeroSessionSnapshotsSynchronizer,
				aicSessionSnapshotsSynchronizer, productInfo, riskAssessmentEnabledProvider, cancellationToken);
		}

		private ILog CreateLogger()
		{
			return LogManager.GetCurrentClassLogger();
		}

		private static ICommonStatus CreateRiskAssessmentServiceCommonStatus(ICommonStatus commonStatus)
		{
			return RaServiceProxyFactory.GetRaServiceCommonStatus(commonStatus);
		}

		private static IProvider<IStatusRegistrator> CreateStatusRegistratorProvider(ICommonStatus commonStatus, ILog logger)
		{
			// The registrator is built on first use, not when GetParameters runs.
			return new LazyInitializationProvider<IStatusRegistrator>(() => CreateStatusRegistrator(commonStatus, logger));
		}

		private static IStatusRegistrator CreateStatusRegistrator(ICommonStatus commonStatus, ILog logger)
		{
			var commonStatusAdapter = new CommonStatusAdapter(commonStatus);
			var loggerStatusRegistrator = new LoggerStatusRegistrator(logger);

			// Every status registration goes to both the common status adapter and the logger.
			return new StatusRegistratorCompositor(commonStatusAdapter, loggerStatusRegistrator);
		}

		private static RaServiceProxyController CreateRaServiceProxyController(IProductInfo productInfo,
			IProvider<CommonConfiguration> configurationProvider, IProvider<IStatusRegistrator> statusRegistratorProvider,
			RiskAssessmentConfiguration riskAssessmentConfiguration, CancellationToken cancellationToken)
		{
			// The audited system id is passed as its string form. The aggregator method is passed
			// as a delegate that turns snapshots into per-item metrics.
			var raServiceController = RaServiceProxyFactory.GetProxyController(productInfo.AuditSystemId.ToString(),
				CreateMetricsStorage(productInfo), configurationProvider,
				statusRegistratorProvider,
				riskAssessmentConfiguration, Ellavan.Spa.Sit.RiskAssessmentService.RaMetricsAggregator.GetItemMetricsDictionaryFromSnapshots, cancellationToken);

			// Started before it is returned, so building Parameters starts risk-assessment work;
			// StopTaskCore joins it.
			raServiceController.Start();

			return raServiceController;
		}

		private static ContainerMetricsStorage CreateMetricsStorage(IProductInfo productInfo)
		{
			var persistentKeyedCollection = CreatePersistentKeyedCollectionRecreateDecorator(productInfo);

			var metricsLockPolicy = CreateMetricsLockPolicy();
			// No container is current when the storage is created.
			Guid? currentContainer = null;

			return new ContainerMetricsStorage(persistentKeyedCollection, metricsLockPolicy,
				currentContainer);
		}

		private static IPersistentKeyedCollection<Guid, ContainerMetrics> CreatePersistentKeyedCollectionRecreateDecorator(
			IProductInfo productInfo)
		{
			var metricsStorageFileName = ProductConfigurationHelper.GetRiskAssessmentMetricsStorageFileName(productInfo);
			var majorVersion = GetPersistentKeyedCollectionMajorVersion();
			// The creation policy is built first because it is used twice: once for the initial
			// collection and once kept by the decorator so that it can recreate the collection for
			// the same file name.
			var persistentContainerMetricsKeyedCollectionCreationPolicy = new CreationPolicyAdapter<IPersistentKeyedCollection<Guid, ContainerMetrics>>(
				() => Ellavan.Spa.Common.Data.PersistentCollections.Factory.GetPersistentDictionary<Guid, ContainerMetrics>(metricsStorageFileName,
					majorVersion,
					true,
					orderLoadedItems: true));

			return new PersistentKeyedCollectionRecreateDecorator<Guid, ContainerMetrics>(
				persistentContainerMetricsKeyedCollectionCreationPolicy.Create(),
				persistentContainerMetricsKeyedCollectionCreationPolicy,
				metricsStorageFileName);
		}

		private static IBulkManager<BulkInitContext> CreateBulkManager()
		{
			// A reference-counted bulk manager with its own monitor lock and a logger named after
			// BackgroundTaskManager.
			return new ReferenceCountBulkManager<BulkInitContext>(CreateBulkManagerLockPolicy(), CreateBulkManagerLogger());
		}

		private static ILockPolicy CreateMetricsLockPolicy()
		{
			return new MonitorResourceLock();
		}

		private static ILockPolicy CreateBulkManagerLockPolicy()
		{
			return new MonitorResourceLock();
		}

		private static ILog CreateBulkManagerLogger()
		{
			// Uses BackgroundTaskManager as the logger name, so bulk-manager messages appear under
			// that category.
			return LogManager.GetLogger<BackgroundTaskManager>();
		}

		private static ImpersonationCache CreateImpersonationCache()
		{
			// 055's ImpersonationCache takes its lock only (it logs nothing).
			return new ImpersonationCache(CreateImpersonationCacheLockPolicy());
		}

		private static IProvider<StateInTimeUIManagerFacade> CreateStateInTimeUIManagerFacadeProvider(string auditedSystemId,
			Func<Guid, IHistoricalSessionsUploader> getHistoricalSessionUploader, IProvider<ICollectorSessions> collectorSessionsProvider)
		{
			return new LazyInitializationProvider<StateInTimeUIManagerFacade>(
				() => CreateStateInTimeUIManagerFacade(auditedSystemId, getHistoricalSessionUploader,
					collectorSessionsProvider));
		}

		private static StateInTimeUIManagerFacade CreateStateInTimeUIManagerFacade(string auditedSystemId,
			Func<Guid, IHistoricalSessionsUploader> getHistoricalSessionUploader, IProvider<ICollectorSessions> collectorSessionsProvider)
		{
			var logger = LogManager.GetLogger<StateInTimeUIManagerFacade>();
			// Assigns a static member, so every CancellationTokenSourceAdapter in the process logs
			// through this facade's Info from now on. The assignment is repeated each time a
			// facade is built.
			CancellationTokenSourceAdapter.LogAction = logger.Info;

			// The two resource strings are the messages for an import of a historical session that
			// failed and for one that finished with some errors.
			return new StateInTimeUIManagerFacade(auditedSystemId, false, logger, getHistoricalSessionUploader, collectorSessionsProvider,
				Resources.ImportHistoricalSessionToDatabaseFailed,
				Resources.ImportHistoricalSessionToDatabaseHasSomeErrors);
		}

		private static DataSetWriterConfigurationFactory CreateDataSetWriterConfigurationFactory(IDataSetWriter<LogEventInfo> logWriter)
		{
			// 143's factory guards its writers with a lock of its own.
			return new DataSetWriterConfigurationFactory(logWriter, new MonitorResourceLock());
		}

		private static ICommonStatus CreateCommonStatus(IProductInfo productInfo, TimeSpan throttlingPeriod,
			IStateInTimeLogEventFactory stateInTimeLogEventFactory, IDataSetWriter<LogEventInfo> logWriter,
			DataSetWriterConfigurationFactory dataSetWriterConfigurationFactory)
		{
			// Container writers are looked up by string and item writers by HostItemKey, both from
			// the one data-set writer factory.
			return Ellavan.Spa.Sit.StatusStorage.Factory.GetCommonStatus(productInfo, throttlingPeriod, stateInTimeLogEventFactory,
				logWriter, CreateDataSetWriterContainerAccessor(dataSetWriterConfigurationFactory),
				CreateDataSetWriterItemAccessor(dataSetWriterConfigurationFactory));
		}

		private static IContextCreationPolicy<IDataSetWriter<LogEventInfo>, string>
			CreateDataSetWriterContainerAccessor(
				DataSetWriterConfigurationFactory dataSetWriterConfigurationFactory)
		{
			return ContextCreationPolicyFactory.Create<IDataSetWriter<LogEventInfo>, string>(
				dataSetWriterConfigurationFactory.GetDataSetWriterContainer);
		}

		private static IContextCreationPolicy<IDataSetWriter<LogEventInfo>, HostItemKey>
			CreateDataSetWriterItemAccessor(
				DataSetWriterConfigurationFactory dataSetWriterConfigurationFactory)
		{
			return ContextCreationPolicyFactory.Create<IDataSetWriter<LogEventInfo>, HostItemKey>(
				dataSetWriterConfigurationFactory.GetDataSetWriterItem);
		}

		private static CreationPolicyRefreshableProvider<bool> CreateRiskAssessmentEnabledProvider(ILicenseManager licenseManager)
		{
			// The refreshable provider wraps a policy whose lambda queries the license, so a new
			// value reflects the license at that moment.
			return new CreationPolicyRefreshableProvider<bool>(new CreationPolicyAdapter<bool>(() =>
				licenseManager.GetLicense().IsRiskAssessmentEnabled));
		}

		private static ILockPolicy CreateImpersonationCacheLockPolicy()
		{
			return new MonitorResourceLock();
		}

		private static ILog CreateImpersonationCacheLogger()
		{
			return LogManager.GetLogger<BackgroundTaskManager>();
		}

		private static IConfigurationProvider CreateConfigurationProvider(IConfigurationNodesHolder configurationNodesHolder)
		{
			return ConfigurationProviderFactory.GetConfigurationProvider(configurationNodesHolder);
		}

		private static ZeroSessionSnapshotsSynchronizer CreateZeroSessionSnapshotsSynchronizer()
		{
			return new ZeroSessionSnapshotsSynchronizer();
		}

		private static AicSessionSnapshotsSynchronizer CreateAicSessionSnapshotsSynchronizer()
		{
			return new AicSessionSnapshotsSynchronizer();
		}

		private static IRefreshableProvider<ICollectorSessionsExtended>
			CreateCollectorSessionsExtended(string sitLocalFolderPath)
		{
			// The creation policy builds local sessions from the folder path, and the cache
			// decorator keeps the built instance between calls.
			var collectorSessionsExtendedProvider =
				new CreationPolicyRefreshableProvider<ICollectorSessionsExtended>(
					CreationPolicyFactory.Create<ICollectorSessionsExtended>(
						() => CreateLocalCollectorSessions(sitLocalFolderPath)));

			return new RefreshableProviderCacheDecorator<ICollectorSessionsExtended>(
				collectorSessionsExtendedProvider);
		}

		private static ICollectorSessionsExtended CreateLocalCollectorSessions(string sitLocalFolderPath)
		{
			return Ellavan.Spa.Common.Sit.Catalog.Factory.GetLocalCollectorSessions(sitLocalFolderPath);
		}

		private static IRefreshableProvider<ICollectorSessions> CreateCollectorSessions(
			IProductInfo productInfo, IProvider<CommonConfiguration> commonConfigurationProvider,
			ImpersonationCache impersonationCache)
		{
			// Same caching pattern as the local sessions, but built from the remote catalog.
			var collectorSessionsProvider =
				new CreationPolicyRefreshableProvider<ICollectorSessions>(
					CreationPolicyFactory.Create<ICollectorSessions>(
						() => CreateRemoteCollectorSessions(productInfo, commonConfigurationProvider, impersonationCache)));

			return new RefreshableProviderCacheDecorator<ICollectorSessions>(
				collectorSessionsProvider);
		}

		private static ICollectorSessions CreateRemoteCollectorSessions(IProductInfo productInfo,
			IProvider<CommonConfiguration> commonConfigurationProvider, ImpersonationCache impersonationCache)
		{
			// The common configuration is read when the sessions are created, so a configuration
			// change takes effect only for sessions created after it.
			return Ellavan.Spa.Common.Sit.Catalog.Factory.GetRemoteCollectorSessions(productInfo, commonConfigurationProvider.Get(),
				impersonationCache);
		}

		private static PersistentDictionary<Guid, CollectionData> CreateCollectionData(
			IProductInfo productInfo)
		{
			var fileName = ProductConfigurationHelper.GetHostSitCollectionDataFileName(productInfo);
			var currentVersion = GetPersistentKeyedCollectionCurrentVersion();
			var lockPolicy = CreateCollectionDataLockPolicy();

			// Opens the host collection-data file at the current version with its own monitor
			// lock. That lock is separate from the per-container lock used by
			// CollectionDataStorage.
			return Ellavan.Spa.Common.Data.PersistentCollections.Factory.GetPersistentDictionary<Guid, CollectionData>(fileName, currentVersion, true, lockPolicy);
		}

		private static ILockPolicy CreateCollectionDataLockPolicy()
		{
			return new MonitorResourceLock();
		}

		private static Func<Guid, IDatabaseFacade, Parameters, CancellationToken, IContainerBackgroundTaskManager>
			CreateContainerTaskManagerFactory()
		{
			// Each call creates a container-level proxy from a container Guid, its database
			// facade, the shared Parameters and a token.
			return (cf, db, ps, ct) => new Ellavan.Spa.Sit.Container.BackgroundTaskManagerProxy(cf, db, ps, ct);
		}

		private static Tasks CreateTasks()
		{
			var refreshTask = new Refresh.Task();

			var cleanSessionsTask = new CleanSessions.Task();

			var cleanCachesTask = new CleanCaches.Task();

			var synchronizeTask = new Synchronize.Task();

			var stopTask = new Stop.Task();

			var collectFailedItemsTask = new CollectFailedItems.Task();

			var collectTask = new Collect.Task();

			// Seven tasks are passed in a fixed order: refresh, clean sessions, clean caches,
			// synchronize, stop, collect failed items and collect.
			return new Tasks(refreshTask, cleanSessionsTask, cleanCachesTask, synchronizeTask, stopTask,
				collectFailedItemsTask,
				collectTask);
		}

		private static ITaskExecutor<HostTask> CreateTaskExecutor()
		{
			// Host tasks run on thread-pool threads rather than on the caller's thread.
			return new ThreadPoolTaskExecutor<HostTask>();
		}

		private static ITaskScheduler<HostTask> CreateTaskScheduler()
		{
			// A timer-based scheduler decides when the host tasks are due.
			return new TimerTaskScheduler<HostTask>();
		}

		private static ITaskExecutor<Guid> CreateContainerTaskExecutor()
		{
			return new ThreadPoolTaskExecutor<Guid>();
		}

		/// <summary>
		/// Returns the shared static instance, so every caller sees the same version object.
		/// </summary>
		private static Version GetPersistentKeyedCollectionCurrentVersion()
		{
			return persistentKeyedCollectionCurrentVersion;
		}

		private static Version GetPersistentKeyedCollectionMajorVersion()
		{
			return persistentKeyedCollectionMajorVersion;
		}

		#endregion
	}
}
