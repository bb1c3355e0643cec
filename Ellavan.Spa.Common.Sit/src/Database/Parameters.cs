/*
 * Bundles, for one container, the collaborators a DatabaseFacade needs, and exposes them through
 * DatabaseFacade.IParameters. The constructor stores the container id as given and passes every
 * other argument through Throw.IfNullElseReturn, keeping the value it returns in a readonly field.
 * Each property returns its field, so the object is fixed after construction. Every consumer of
 * one instance therefore sees the same providers, scheduler, logger and cancellation token. No
 * member does work of its own; the behaviour lives in the objects it carries.
 */
using System;
using System.Threading;
using Common.Logging;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer;
using Ellavan.Spa.Common.Sit.Database.ImpersonationRunner;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Scheduler;

namespace Ellavan.Spa.Common.Sit.Database
{
    /// <summary>
    /// A caller builds this once with every dependency and hands it to whatever reads
    /// DatabaseFacade.IParameters; the class adds no logic beyond storing and returning.
    /// </summary>
    internal class Parameters : DatabaseFacade.IParameters
    {
        /// <summary>
        /// A Guid is a value type and cannot be null, so it is the only argument stored without
        /// going through Throw.IfNullElseReturn.
        /// </summary>
        private readonly Guid _containerId;
        /// <summary>
        /// Yields the single ContainerConfiguration, as opposed to the refreshable Guid-keyed map
        /// held in the next field.
        /// </summary>
        private readonly IProvider<ContainerConfiguration> _configurationProvider;
        private readonly IRefreshableProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>> _containersRefreshableProvider;
        /// <summary>
        /// The local source yields IContainerSessionsExtended, while the remote one below yields
        /// only IContainerSessions.
        /// </summary>
        private readonly IProvider<IContainerSessionsExtended> _sitLocalSessionsProvider;
        private readonly IProvider<IContainerSessions> _remoteSessionsProvider;
        private readonly ICommonStatus _commonStatus;
        private readonly IDatabaseMaintainer _databaseMaintainer;
        private readonly IImpersonationContextRunner _impersonationContextRunner;
        private readonly IBulkManager<BulkInitContext> _bulkManager;
        private readonly ZeroSessionSnapshotsSynchronizer _zeroSessionSnapshotsSynchronizer;
        private readonly CollectionDataStorage _collectionDataStorage;
        /// <summary>
        /// Builds a session-import handler from host item keys alone;
        /// ZeroSessionImportHandlerFactory has this shape.
        /// </summary>
        private readonly IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, System.Collections.Generic.IEnumerable<HostItemKey>> _importZeroSessionHandlerFactory;
        /// <summary>
        /// Same shape as the zero-session factory plus a DateTime operation time;
        /// HistoricalSessionImportHandlerFactory has this shape and passes that time into each
        /// handler it creates.
        /// </summary>
        private readonly IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, DateTime, System.Collections.Generic.IEnumerable<HostItemKey>> _importHistoricalSessionHandlerFactory;
        /// <summary>
        /// For a given DbOperation, creates a lock policy over DbKey values.
        /// </summary>
        private readonly IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> _databaseContextLockProvider;
        private readonly ITaskScheduler<DatabaseFacade.TaskContext> _taskScheduler;
        private readonly IProductInfo _productInfo;
        /// <summary>
        /// Copies of a CancellationToken still observe their source, so every consumer reading this
        /// property shares one cancellation signal.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly ILog _logger;

        /// <summary>
        /// The two factory parameters differ only in whether Create also takes a DateTime, so their
        /// types keep them from being swapped by mistake.
        /// </summary>
        public Parameters(
            Guid containerId,
            IProvider<ContainerConfiguration> configurationProvider,
            IRefreshableProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>> containersRefreshableProvider,
            IProvider<IContainerSessionsExtended> sitLocalSessionsProvider,
            IProvider<IContainerSessions> remoteSessionsProvider,
            ICommonStatus commonStatus,
            IDatabaseMaintainer databaseMaintainer,
            IImpersonationContextRunner impersonationContextRunner,
            IBulkManager<BulkInitContext> bulkManager,
            ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer,
            CollectionDataStorage collectionDataStorage,
            IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, System.Collections.Generic.IEnumerable<HostItemKey>> importZeroSessionHandlerFactory,
            IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, DateTime, System.Collections.Generic.IEnumerable<HostItemKey>> importHistoricalSessionHandlerFactory,
            IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> databaseContextLockProvider,
            ITaskScheduler<DatabaseFacade.TaskContext> taskScheduler,
            IProductInfo productInfo,
            CancellationToken cancellationToken,
            ILog logger
            )
        {
            _containerId = containerId;
            _configurationProvider = Throw.IfNullElseReturn(configurationProvider, nameof(configurationProvider));
            _containersRefreshableProvider = Throw.IfNullElseReturn(containersRefreshableProvider, nameof(containersRefreshableProvider));
            _sitLocalSessionsProvider = Throw.IfNullElseReturn(sitLocalSessionsProvider, nameof(sitLocalSessionsProvider));
            _remoteSessionsProvider = Throw.IfNullElseReturn(remoteSessionsProvider, nameof(remoteSessionsProvider));
            _commonStatus = Throw.IfNullElseReturn(commonStatus, nameof(commonStatus));
            _databaseMaintainer = Throw.IfNullElseReturn(databaseMaintainer, nameof(databaseMaintainer));
            _impersonationContextRunner = Throw.IfNullElseReturn(impersonationContextRunner, nameof(impersonationContextRunner));
            _bulkManager = Throw.IfNullElseReturn(bulkManager, nameof(bulkManager));
            _zeroSessionSnapshotsSynchronizer = Throw.IfNullElseReturn(zeroSessionSnapshotsSynchronizer, nameof(zeroSessionSnapshotsSynchronizer));
            _collectionDataStorage = Throw.IfNullElseReturn(collectionDataStorage, nameof(collectionDataStorage));
            _importZeroSessionHandlerFactory = Throw.IfNullElseReturn(importZeroSessionHandlerFactory, nameof(importZeroSessionHandlerFactory));
            _importHistoricalSessionHandlerFactory = Throw.IfNullElseReturn(importHistoricalSessionHandlerFactory, nameof(_importHistoricalSessionHandlerFactory));
            _databaseContextLockProvider = Throw.IfNullElseReturn(databaseContextLockProvider, nameof(_databaseContextLockProvider));
            _taskScheduler = Throw.IfNullElseReturn(taskScheduler, nameof(_taskScheduler));
            _productInfo = Throw.IfNullElseReturn(productInfo, nameof(_productInfo));
            // CancellationToken is a value type and cannot be null; it goes through the same
            // helper as the reference arguments.
            _cancellationToken = Throw.IfNullElseReturn(cancellationToken, nameof(_cancellationToken));
            _logger = Throw.IfNullElseReturn(logger, nameof(logger));
        }

        /// <summary>
        /// Each property below returns its field as stored, with no wrapping, copying into new
        /// objects or lazy creation.
        /// </summary>
        public Guid ContainerId => _containerId;

        public IProvider<ContainerConfiguration> ConfigurationProvider => _configurationProvider;

        public IRefreshableProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>> ContainersRefreshableProvider => _containersRefreshableProvider;

        public IProvider<IContainerSessionsExtended> SitLocalSessionsProvider => _sitLocalSessionsProvider;

        public IProvider<IContainerSessions> RemoteSessionsProvider => _remoteSessionsProvider;

        public ICommonStatus CommonStatus => _commonStatus; 

        public IDatabaseMaintainer DatabaseMaintainer => _databaseMaintainer;

        public IImpersonationContextRunner ImpersonationContextRunner => _impersonationContextRunner;

        public IBulkManager<BulkInitContext> BulkManager => _bulkManager;

        public ZeroSessionSnapshotsSynchronizer ZeroSessionSnapshotsSynchronizer => _zeroSessionSnapshotsSynchronizer;

        public CollectionDataStorage CollectionDataStorage => _collectionDataStorage;

        public IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, System.Collections.Generic.IEnumerable<HostItemKey>> ImportZeroSessionHandlerFactory => _importZeroSessionHandlerFactory;

        public IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, DateTime, System.Collections.Generic.IEnumerable<HostItemKey>> ImportHistoricalSessionHandlerFactory => _importHistoricalSessionHandlerFactory;

        public IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> DatabaseContextLockProvider => _databaseContextLockProvider;

        public ITaskScheduler<DatabaseFacade.TaskContext> TaskScheduler => _taskScheduler;
        public IProductInfo ProductInfo => _productInfo;

        public CancellationToken CancellationToken => _cancellationToken;

        public ILog Logger => _logger;
    }
}
