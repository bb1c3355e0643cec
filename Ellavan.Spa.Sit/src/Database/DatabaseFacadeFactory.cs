/*
 * Builds a database facade together with the collaborators it needs: a parameter bundle, timeouts,
 * a maintainer, an impersonation runner, session import handler factories and a context lock
 * provider. The constructor checks the shared dependencies for null and creates two monitor lock
 * instances that every maintainer from this factory reuses. GetParameters combines the caller's
 * per-container objects with the factory-wide bulk manager, zero-session synchronizer, product
 * info, termination token and logger, plus a new timer scheduler. GetDatabaseFacade then pairs
 * those parameters with a fixed one-minute validate period and the debug-mode provider. So the
 * pieces passed to GetParameters, several of which this factory can also build, come first and the
 * facade comes last.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Audit;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer;
using Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer.Storage;
using Ellavan.Spa.Common.Sit.Database.ImpersonationRunner;
using Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler;
using Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler.Factory;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Executor;
using Ellavan.Spa.Common.Sit.Task.Scheduler;
using static Ellavan.Spa.Common.Utils;

namespace Ellavan.Spa.Sit.Database
{
    internal class DatabaseFacadeFactory : IDatabaseFacadeFactory
    {
        /// <summary>
        /// The log category comes from DatabaseFacade rather than this class, and this one static
        /// logger is handed to every Parameters built in GetParameters.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger<DatabaseFacade>();

        /// <summary>
        /// The name is computed once per process from the audit system id, as
        /// "&lt;id&gt;-DB-InstanceContextLock", so every instance lock built in
        /// GetInstanceContextLockPolicy uses the same mutex name.
        /// </summary>
        private static readonly string InstanceContextLockName = string.Format("{0}-DB-InstanceContextLock", Core.ProductInfo.Get().AuditSystemId);

        private readonly IBulkManager<BulkInitContext> _bulkManager;

        private readonly ZeroSessionSnapshotsSynchronizer _zeroSessionSnapshotsSynchronizer;

        private readonly AicSessionSnapshotsSynchronizer _aicSessionSnapshotsSynchronizer;

        private readonly IProductInfo _productInfo;

        private readonly CancellationToken _terminateToken;

        /// <summary>
        /// Fixed at 1.0 and only exposed through DatabaseMaintainerStorageVersion.
        /// </summary>
        private readonly Version _databaseMaintainerStorageVersion = new Version(1, 0);

        /// <summary>
        /// Passed to every maintainer from GetDatabaseMaintainer, so maintainers from this factory
        /// share this one context lock instance even though each has its own storage.
        /// </summary>
        private readonly ILockPolicy _monitorContextLockPolicy;

        /// <summary>
        /// A separate instance from the context lock, shared by every in-memory storage this
        /// factory creates.
        /// </summary>
        private readonly ILockPolicy _monitorStorageLockPolicy;

        private readonly IRefreshableProvider<bool> _isDebugModeEnabledProvider;

        /// <summary>
        /// Every dependency except isDebugModeEnabledProvider goes through Throw.IfNullElseReturn
        /// with its parameter name; the debug-mode provider is stored as given.
        /// </summary>
        public DatabaseFacadeFactory(IBulkManager<BulkInitContext> bulkManager, ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer, AicSessionSnapshotsSynchronizer aicSessionSnapshotsSynchronizer, IProductInfo productInfo, IRefreshableProvider<bool> isDebugModeEnabledProvider, CancellationToken terminateToken)
        {
            _isDebugModeEnabledProvider = isDebugModeEnabledProvider;
            _bulkManager = Throw.IfNullElseReturn<IBulkManager<BulkInitContext>>(bulkManager, "bulkManager");
            _zeroSessionSnapshotsSynchronizer = Throw.IfNullElseReturn<ZeroSessionSnapshotsSynchronizer>(zeroSessionSnapshotsSynchronizer, "zeroSessionSnapshotsSynchronizer");
            _aicSessionSnapshotsSynchronizer = Throw.IfNullElseReturn<AicSessionSnapshotsSynchronizer>(aicSessionSnapshotsSynchronizer, "aicSessionSnapshotsSynchronizer");
            _productInfo = Throw.IfNullElseReturn<IProductInfo>(productInfo, "productInfo");
            _terminateToken = Throw.IfNullElseReturn<CancellationToken>(terminateToken, "terminateToken");
            _monitorContextLockPolicy = new MonitorResourceLock();
            // Both fields hold MonitorResourceLock objects, but they are distinct instances, so
            // taking the storage lock does not contend with the context lock.
            _monitorStorageLockPolicy = GetMonitorLockPolicy();
        }

        /// <summary>
        /// Each call creates a new facade with no caching; the parameters are passed through
        /// unchanged and only the timeouts and debug-mode provider are added here.
        /// </summary>
        public IDatabaseFacade GetDatabaseFacade(DatabaseFacade.IParameters parameters)
        {
            DatabaseFacade.IParameters databaseFacadeParameters = parameters;
            // Rebuilt on every call from the same one-minute period, so every facade gets equal
            // timeouts.
            DatabaseFacade.ITimeouts databaseFacadeTimeouts = GetDatabaseFacadeTimeouts();
            DatabaseFacadeFactory    databaseFacadeFactory  = this;

            var facade = new DatabaseFacade(databaseFacadeParameters, databaseFacadeTimeouts, databaseFacadeFactory._isDebugModeEnabledProvider);
            return facade;
        }

        /// <summary>
        /// Container-specific objects come from the caller, while the bulk manager, zero-session
        /// synchronizer, product info, termination token and logger are the factory's own and
        /// shared by all parameter sets it returns.
        /// </summary>
        public DatabaseFacade.IParameters GetParameters(Guid                                                                                                                     containerId, IProvider<ContainerConfiguration> containerConfigurationProvider,
            IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>>                                                                                                       containerConfigurationCollectionProvider,
            IProvider<IContainerSessionsExtended>                                                                                                                                containerSessions,
            IProvider<IContainerSessions>                                                                                                                                        iContainerSessionsProvider,
            ICommonStatus                                                                                                                                                        commonStatus,
            IDatabaseMaintainer                                                                                                                                                  databaseMaintainer,
            IImpersonationContextRunner                                                                                                                                          impersonationContextRunner,
            CollectionDataStorage                                                                                                                                                collectionDataStorage,
            IContextCreationPolicy<ISessionImportHandler,              System.Collections.Generic.IEnumerable<HostItemKey>>                                                      zeroSessionImportHandlerFactory,
            IContextCreationPolicy<ISessionImportHandler,              DateTime, System.Collections.Generic.IEnumerable<HostItemKey>>                                            historicalSessionImportHandlerFactory,
            IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> databaseContextLockProvider)
        {
            // The factory-held bulk manager and zero-session synchronizer sit between
            // impersonationContextRunner and collectionDataStorage in the argument order, and a
            // new scheduler from GetTaskScheduler is added per call.
            DatabaseFacade.IParameters parameters = new Parameters(
                                                                   containerId,
                                                                   containerConfigurationProvider,
                                                                   containerConfigurationCollectionProvider,
                                                                   containerSessions,
                                                                   iContainerSessionsProvider,
                                                                   commonStatus,
                                                                   databaseMaintainer,
                                                                   impersonationContextRunner,
                                                                   _bulkManager,
                                                                   _zeroSessionSnapshotsSynchronizer,
                                                                   collectionDataStorage,
                                                                   zeroSessionImportHandlerFactory,
                                                                   historicalSessionImportHandlerFactory,
                                                                   databaseContextLockProvider,
                                                                   GetTaskScheduler(),
                                                                   _productInfo,
                                                                   _terminateToken,
                                                                   logger);
            return parameters;
        }

        /// <summary>
        /// The cache is first adapted into a token provider by ImpersonationCacheTokenProvider,
        /// then wrapped by GetTokenProvider in the cancellation decorator before the runner
        /// receives it.
        /// </summary>
        public IImpersonationContextRunner GetImpersonationContextRunner(ImpersonationCache impersonationCache)
        {
            var tokenProvider = GetTokenProvider(new ImpersonationCacheTokenProvider(impersonationCache));
                var restilt =new ImpersonationContextRunner(tokenProvider);
                return restilt;
        }

        /// <summary>
        /// Only adds ImpersonationTokenProviderCancellationDecorator around the given provider; the
        /// key and token types stay the same.
        /// </summary>
        private IContextProvider<string, string, string, ImpersonationToken> GetTokenProvider(IContextProvider<string, string, string, ImpersonationToken> impersonationCache)
        {
            IContextProvider<string, string, string, ImpersonationToken> contextProvider = impersonationCache;

            return new ImpersonationTokenProviderCancellationDecorator(contextProvider);
        }

        /// <summary>
        /// Each call returns a new factory bound to this container id and status; handlers it
        /// creates take a sequence of HostItemKey.
        /// </summary>
        public IContextCreationPolicy<ISessionImportHandler, IEnumerable<HostItemKey>> GetZeroSessionImportHandlerFactory(Guid containerId, ICommonStatus sessionImportProvider)
        {
            return new ZeroSessionImportHandlerFactory(containerId, sessionImportProvider);
        }

        /// <summary>
        /// Same as the zero-session variant, except that handlers created from it take a DateTime
        /// as well as the HostItemKey sequence.
        /// </summary>
        public IContextCreationPolicy<ISessionImportHandler, DateTime, IEnumerable<HostItemKey>> GetHistoricalSessionImportHandlerFactory(Guid containerId, ICommonStatus sessionImportProvider)
        {
            return new HistoricalSessionImportHandlerFactory(containerId, sessionImportProvider);
        }

        /// <summary>
        /// Each maintainer gets fresh, empty storage from GetDatabaseMaintainerStorage, so recorded
        /// data is not shared between maintainers, while the context lock is.
        /// </summary>
        public IDatabaseMaintainer GetDatabaseMaintainer()
        {
            IDatabaseMaintainerStorage databaseMaintainerStorage = GetDatabaseMaintainerStorage();
            return new DatabaseMaintainer(databaseMaintainerStorage, _monitorContextLockPolicy);
        }

        /// <summary>
        /// Only Validate is mapped to an operation lock status here; the provider
        /// decides what any other operation maps to.
        /// </summary>
        public IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> GetDatabaseContextLockProvider(IProvider<CommonConfiguration> commonConfigurationProvider)
        {
            // 143's DbOperation and LockStatus name these Validate, and NoLock, MonitorLock and
            // MutextLock (the file named them ValidateDbConnection, Idle, UpdateCache, WaitLocks).
            var operationLockValueMap = new Dictionary<DbOperation, LockStatus>
            {
                {DbOperation.Validate, LockStatus.MonitorLock}
            };
            // MonitorLock locks within the process, while MutextLock uses a named mutex and so
            // serializes across processes. NoLock takes no lock.
            var statusMap = new Dictionary<LockStatus, IContextLockPolicy<DbKey>>
            {
                {LockStatus.NoLock, new IdleContextLock<DbKey>()},
                {LockStatus.MonitorLock, new MonitorResourceContextLock<DbKey>()},
                {LockStatus.MutextLock, GetInstanceContextLockPolicy(_productInfo)}
            };
            // Each call builds fresh lock policy objects for both maps; the instance lock still
            // resolves to the shared mutex name, and the configuration provider is passed through
            // with both maps.
            return new DatabaseContextLockProvider(commonConfigurationProvider, operationLockValueMap, statusMap);
        }

        private DatabaseFacade.ITimeouts GetDatabaseFacadeTimeouts()
        {
            // One minute is the total validate period every facade from this factory receives.
            TimeSpan            totalValidatePeriod = TimeSpan.FromMinutes(1);
            DatabaseFacade.ITimeouts databaseFacadeTimeouts  = new Ellavan.Spa.Common.Sit.Database.Timeouts(totalValidatePeriod);
            return databaseFacadeTimeouts;
        }

        private ITaskExecutor<DatabaseFacade.TaskContext> GetTaskExecutor()
        {
            return new ThreadPoolTaskExecutor<DatabaseFacade.TaskContext>();
        }

        private ITaskScheduler<DatabaseFacade.TaskContext> GetTaskScheduler()
        {
            // A new scheduler per GetParameters call, so parameter sets do not share one.
            return new TimerTaskScheduler<DatabaseFacade.TaskContext>();
        }

        private IDatabaseMaintainerStorage GetDatabaseMaintainerStorage()
        {
            // Starts empty; each DbKey maps to its own dictionary of string keys to DateTime
            // values.
            var value = new Dictionary<DbKey, IDictionary<string, DateTime>>();

            DatabaseFacadeFactory databaseFacadeFactory = this;
            // All storages from this factory take the same storage lock, so access to separate
            // storages is still serialized on it.
            IDatabaseMaintainerStorage databaseMaintainerStorage = new InMemoryDatabaseMaintainerStorage(value, databaseFacadeFactory._monitorStorageLockPolicy);
            return databaseMaintainerStorage;
        }

        private ILockPolicy GetMonitorLockPolicy()
        {
            return new MonitorResourceLock();
        }

        private static IContextLockPolicy<DbKey> GetInstanceContextLockPolicy(IProductInfo productInfo)
        {
            // The mutex name comes only from the static InstanceContextLockName, so every lock
            // built here contends on the same named mutex.
            return new InstanceContextLock<DbKey>(new MutexLockPolicy(InstanceContextLockName));
        }

        /// <summary>
        /// Always 1.0, read from the field set at construction.
        /// </summary>
        public Version DatabaseMaintainerStorageVersion
        {
            get
            {
                DatabaseFacadeFactory databaseFacadeFactory = this;
                Version version = databaseFacadeFactory._databaseMaintainerStorageVersion;
                return version;
            }
        }
    }
}
