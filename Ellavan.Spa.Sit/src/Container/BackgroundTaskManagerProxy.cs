/*
 * Wraps a per-container background task manager behind the base start/stop lifecycle. Nothing is
 * built until the base class calls StartTaskCore, which assembles the task list, the parameter
 * bundle, two thread-pool executors and a timer scheduler, then creates and starts the inner
 * manager. Until then the inner field is null, and the public members that reach it go through
 * CheckStarted and throw. The inner manager's two upload events are re-raised on this object's own
 * events with the original sender. Stopping, through either the base Stop or Dispose, passes the
 * timeout on to the inner manager if one exists.
 */
namespace Ellavan.Spa.Sit.Container
{
    using System;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.License;
    using Ellavan.Spa.Common.Core.Storage;
    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
    using Ellavan.Spa.Common.Sit.Config;
    using Ellavan.Spa.Common.Sit.Database;
    using Ellavan.Spa.Common.Sit.Task.Container;
    using Ellavan.Spa.Common.Sit.Task.Executor;
    using Ellavan.Spa.Common.Sit.Task.Scheduler;
    using Ellavan.Spa.Common.Sit.UI;
    using Ellavan.Spa.Common.Storage;
    using Ellavan.Spa.Sit.CollectUsageStatistics;

    internal class BackgroundTaskManagerProxy : Ellavan.Spa.Common.Core.Tasks.BackgroundTaskManager, IContainerBackgroundTaskManager
    {
        /// <summary>
        /// Scopes the session providers, configuration provider, collection storage and statistics
        /// manager built below to this one container.
        /// </summary>
        private readonly Guid containerId;
        private readonly IDatabaseFacade databaseFacade;
        /// <summary>
        /// Host-wide inputs; the constructor rejects null because CreateParameters and the factory
        /// methods read many members of it.
        /// </summary>
        private readonly Ellavan.Spa.Sit.Host.Parameters parameters;

        /// <summary>
        /// Null until StartTaskCore runs; CheckStarted and StopTaskCore rely on that null to tell
        /// whether the proxy has started.
        /// </summary>
        private BackgroundTaskManager backgroundTaskManager;

        public BackgroundTaskManagerProxy(Guid containerId, IDatabaseFacade databaseFacade, Ellavan.Spa.Sit.Host.Parameters parameters, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            this.containerId = containerId;
            this.parameters = parameters;
            this.databaseFacade = databaseFacade;
        }

        /// <summary>
        /// Both events are raised from the inner manager's events of the same name, with the inner
        /// sender and arguments passed through unchanged.
        /// </summary>
        public event EventHandler OnZeroSessionUploadedToDatabase;

        public event EventHandler OnHistoricalSessionUploadedOnRemoteStorage;

        public IHistoricalSessionsUploader HistoricalSessionsUploader
        {
            get
            {
                // Before start this throws InvalidOperationException rather than returning null.
                this.CheckStarted();
                return this.backgroundTaskManager.HistoricalSessionsUploader;
            }
        }

        public void CollectFailedItems()
        {
            this.CheckStarted();
            this.backgroundTaskManager.CollectFailedItems();
        }

        public void Collect(string itemName)
        {
            this.CheckStarted();
            this.backgroundTaskManager.Collect(itemName);
        }

        public void Dispose()
        {
            // Uses the fixed five-second ShutdownTimeout; before start, StopTaskCore finds no
            // inner manager and stops nothing there.
            this.Stop(GetShutdownTimeout());
        }

        protected override void StartTaskCore()
        {
            var tasks = this.CreateTasksLoader();
            var parameters = this.CreateParameters();

            // Each factory call returns a fresh executor or scheduler, so none is shared with
            // another proxy through these methods.
            this.backgroundTaskManager = new BackgroundTaskManager(this.containerId, tasks, parameters, CreateDatabaseTaskExecutor(), CreateTaskExecutor(), CreateTaskScheduler(), this.CancellationToken);
            // Subscribing before Start means an upload that completes right after start is still
            // relayed.
            this.backgroundTaskManager.OnZeroSessionUploadedToDatabase += this.BackgroundTaskManager_OnZeroSessionUploadedToDatabase;
            this.backgroundTaskManager.OnHistoricalSessionUploadedOnRemoteStorage += this.BackgroundTaskManager_OnHistoricalSessionUploadedOnRemoteStorage;

            this.backgroundTaskManager.Start();
        }

        /// <summary>
        /// Lost from the file; written from StartTaskCore: the manager built there is stopped within
        /// the timeout (nothing to stop before start).
        /// </summary>
        protected override void StopTaskCore(TimeSpan timeout)
        {
            this.backgroundTaskManager?.Stop(timeout);
        }

        private BackgroundTaskManager.ITasks CreateTasksLoader()
        {
            return new Tasks();
        }

        /// <summary>
        /// Builds the container-scoped pieces first; the rest of the bundle is copied straight from
        /// the host parameters.
        /// </summary>
        private Parameters CreateParameters()
        {
            var localSessionsProvider = this.CreateLocalSessionsProvider();
            var hostConfigurationProvider = CreateHostConfigurationProvider(this.containerId, this.parameters.ContainersConfigurationProvider);
            var remoteSessionsProvider = this.CreateRemoteSessionsProvider();
            var collectionDataStorage = this.CreateCollectionDataStorage();
            var isRiskAssessmentEnabledProvider = CreateRiskAssessmentEnabledProvider(this.parameters.LicenseManager);
            var statisticsCollectorService = this.CreateCollectStatisticsManager();

            return new Parameters
            {
                ProductInfo = this.parameters.ProductInfo,
                CommonStatus = this.parameters.CommonStatus,
                DatabaseFacade = this.databaseFacade,
                CommonConfigurationProvider = this.parameters.CommonConfigurationProvider,
                ContainerConfigurationProvider = hostConfigurationProvider,
                SitLocalSessionsProvider = localSessionsProvider,
                RemoteSessionsProvider = remoteSessionsProvider,
                ZeroSessionSnapshotsSynchronizer = this.parameters.ZeroSessionSnapshotsSynchronizer,
                CollectionDataStorage = collectionDataStorage,
                RiskAssessmentServiceProxyController = this.parameters.RiskAssessmentServiceProxyController,
                HostConfigurationManager = this.parameters.HostConfigurationManager,
                StateInTimeServiceFactory = this.parameters.StateInTimeServiceFactory,
                IsRiskAssessmentEnabledProvider = isRiskAssessmentEnabledProvider,
                CollectStatisticsManager = statisticsCollectorService
            };
        }

        private static IRefreshableProvider<bool> CreateRiskAssessmentEnabledProvider(ILicenseManager licenseManager)
        {
            // The license is queried when the lambda runs, not when this method runs, so the flag
            // reflects the license at that time.
            return new CreationPolicyRefreshableProvider<bool>(new CreationPolicyAdapter<bool>(() =>
                licenseManager.GetLicense().IsRiskAssessmentEnabled));
        }

        private ICollectStatisticsManager CreateCollectStatisticsManager()
        {
            // IsItemHostConfigurationLoaded is passed as a delegate, so the statistics manager can
            // ask about an item whenever it needs to.
            return new ContainerCollectStatisticsManager(this.containerId,
                this.parameters.StatisticsCollectorServiceFactory, this.IsItemHostConfigurationLoaded);
        }

        protected bool IsItemHostConfigurationLoaded(HostItemKey itemKey)
        {
            // True when the host configuration manager returns an item for the key, false when it
            // returns null.
            return this.parameters.HostConfigurationManager.TryGetItemByKey(itemKey) != null;
        }

        private static CollectionDataStorage CreateCollectionDataStorage(IStorage<CollectionData> storage)
        {
            // Wraps a given storage with its own monitor lock, unlike the parameterless overload,
            // which builds container-scoped storage and takes its lock from the host's lock
            // policy.
            var collectionStorage = new CollectionDataStorage(storage, new MonitorResourceLock());
            return collectionStorage;
        }

        private static IProvider<ContainerConfiguration> CreateHostConfigurationProvider(Guid containerId, IRefreshableProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>> containersConfigurationsProvider)
        {
            // The dictionary is fetched and indexed each time the lambda runs; if this container
            // has no entry, the Dictionary indexer throws KeyNotFoundException to the caller.
            return new ProviderFunction<ContainerConfiguration>(() => containersConfigurationsProvider.Get()[containerId]);
        }

        private IProvider<IContainerSessionsExtended> CreateLocalSessionsProvider()
        {
            // The adapter narrows the host's sessions provider to this container, and the
            // decorator serialises calls through a lock created here, so it is not shared with the
            // remote provider.
            var localSessionsProvider = new ProviderThreadSafeDecorator<IContainerSessionsExtended>(
                                            new Common.Sit.Catalog.Adapter.ContainerSessionsExtendedProviderAdapter(
                                                this.containerId,
                                                this.parameters.LocalSessionsProvider),
                                            new MonitorResourceLock());
            return localSessionsProvider;
        }

        private IProvider<IContainerSessions> CreateRemoteSessionsProvider()
        {
            var remoteSessionsProvider = new ProviderThreadSafeDecorator<IContainerSessions>(
                                            new Common.Sit.Catalog.Adapter.ContainerSessionsProviderAdapter(
                                                this.containerId,
                                                this.parameters.RemoteSessionsProvider),
                                            new MonitorResourceLock());
            return remoteSessionsProvider;
        }

        private CollectionDataStorage CreateCollectionDataStorage()
        {
            var decorator = new PersistantDictionaryDecorator<Guid, CollectionData>(this.parameters.CollectionDataPersistentDictionary);
            // The context decorator binds the persistent dictionary wrapper to containerId, so
            // reads and writes stay within this container's context.
            var contextDecorator = new ContextStorageDecorator<Guid, CollectionData>(decorator, this.containerId);
            // Unlike the session providers, the lock is not a new monitor but the host's
            // DataStorageLockPolicy adapted to this container's id.
            return new CollectionDataStorage(contextDecorator, new MonitorResourceContextLockAdapter<Guid>(this.parameters.DataStorageLockPolicy, this.containerId));
        }

        private void BackgroundTaskManager_OnZeroSessionUploadedToDatabase(object sender, EventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = this.OnZeroSessionUploadedToDatabase;
            handler?.Invoke(sender, e);
        }

        private void BackgroundTaskManager_OnHistoricalSessionUploadedOnRemoteStorage(object sender, EventArgs e)
        {
            var handler = this.OnHistoricalSessionUploadedOnRemoteStorage;
            handler?.Invoke(sender, e);
        }

        private void CheckStarted()
        {
            // Guards every public member that reaches the inner manager.
            if (this.backgroundTaskManager == null)
            {
                throw new InvalidOperationException("Cannot start task - host is not running");
            }
        }

        private static ITaskScheduler<ContainerTaskManager.Context> CreateTaskScheduler()
        {
            return new TimerTaskScheduler<ContainerTaskManager.Context>();
        }

        private static ITaskExecutor<ContainerTaskManager.Context> CreateTaskExecutor()
        {
            return new ThreadPoolTaskExecutor<ContainerTaskManager.Context>();
        }

        private static ITaskExecutor<HostItemKey> CreateDatabaseTaskExecutor()
        {
            // Database work gets its own executor keyed by HostItemKey, separate from the one for
            // container task contexts.
            return new ThreadPoolTaskExecutor<HostItemKey>();
        }

        /// <summary>
        /// Used only by Dispose; callers of the base Stop pass their own timeout.
        /// </summary>
        private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(5.0);

        private static TimeSpan GetShutdownTimeout()
        {
            return ShutdownTimeout;
        }
    }
}
