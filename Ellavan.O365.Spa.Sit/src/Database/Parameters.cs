/*
 * Bundles the collaborators that one container's database work needs into a single immutable
 * object behind IParameters. The constructor takes every dependency, checks the reference-typed
 * ones and stores them in readonly fields. Each property then returns the stored object unchanged,
 * so all consumers of one instance share the same providers, locks, storages and scheduler.
 * Nothing is created lazily or replaced, so no call order is needed after construction.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using static Ellavan.Spa.Common.Sit.Database.DatabaseFacade;
using Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer;
using Ellavan.Spa.Common.Sit.Database.ImpersonationRunner;
using Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Scheduler;
using ILog = Common.Logging.ILog;

namespace Ellavan.O365.Spa.Sit.Database
{
    /// <summary>
    /// The class has no logic beyond the argument checks in the constructor. Adding a dependency
    /// therefore means adding a field, a constructor parameter, an assignment and a property
    /// together.
    /// </summary>
    internal class Parameters : IParameters
    {
        /// <summary>
        /// This is the only argument that skips the null check, because a Guid is a value type.
        /// Guid.Empty is stored as given.
        /// </summary>
        private readonly Guid containerId;
        private readonly IProvider<ContainerConfiguration> configurationProvider;
        private readonly IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containersRefreshableProvider;
        /// <summary>
        /// This field and the next have the same type, IContainerSessionsExtended, so the compiler
        /// cannot catch swapped arguments. The constructor pairs them by position only, with
        /// sitSessionsProvider first and aicSessionsProvider second.
        /// </summary>
        private readonly IProvider<IContainerSessionsExtended> sitSessionsProvider;
        private readonly IProvider<IContainerSessionsExtended> aicSessionsProvider;
        private readonly IProvider<IContainerSessions> remoteSessionsProvider;
        private readonly IDatabaseMaintainer databaseMaintainer;
        private readonly IImpersonationContextRunner impersonationContextRunner;
        private readonly IBulkManager<Ellavan.Common.SitLib.Upload.Importer.BulkInitContext> bulkManager;
        private readonly ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer;
        private readonly AicSessionSnapshotsSynchronizer aicSessionSnapshotsSynchronizer;
        private readonly ILockPolicy aicTrusteeCacheLock;
        /// <summary>
        /// Like the two session providers, these two storages share one type and are told apart
        /// only by their position in the constructor's parameter list.
        /// </summary>
        private readonly CollectionDataStorage collectionDataStorage;
        private readonly CollectionDataStorage collectionAicDataStorage;
        /// <summary>
        /// The two handler factories differ in their inputs: the historical one takes a DateTime as
        /// well as the host item keys, while the zero-session one takes only the keys.
        /// </summary>
        private readonly IContextCreationPolicy<ISessionImportHandler, IEnumerable<HostItemKey>> importZeroSessionHandlerFactory;
        private readonly IContextCreationPolicy<ISessionImportHandler, DateTime, IEnumerable<HostItemKey>> importHistoricalSessionHandlerFactory;
        /// <summary>
        /// This is kept as a creation policy rather than as a lock, so each user obtains its lock
        /// context for the DbOperation at hand.
        /// </summary>
        private readonly IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> databaseContextLockProvider;
        private readonly ITaskScheduler<TaskContext> taskScheduler;
        private readonly IProductInfo productInfo;
        /// <summary>
        /// The token is captured once at construction, so every consumer of this object observes
        /// cancellation through the same token.
        /// </summary>
        private readonly CancellationToken cancellationToken;
        private readonly ILog logger;
        private readonly IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> aicRightsMapProvider;

        /// <summary>
        /// Argument order matters here, since several parameters share a type. aicRightsMapProvider
        /// sits among the synchronizers in this list but is assigned near the end of the body, so
        /// the assignment order does not mirror the parameter order.
        /// </summary>
        public Parameters(Guid containerId, IProvider<ContainerConfiguration> configurationProvider, IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containersRefreshableProvider,
            IProvider<IContainerSessionsExtended> sitSessionsProvider, IProvider<IContainerSessionsExtended> aicSessionsProvider, IProvider<IContainerSessions> remoteSessionsProvider, 
            IDatabaseMaintainer databaseMaintainer, IImpersonationContextRunner impersonationContextRunner, IBulkManager<Ellavan.Common.SitLib.Upload.Importer.BulkInitContext> bulkManager, 
            ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer, AicSessionSnapshotsSynchronizer aicSessionSnapshotsSynchronizer, IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> aicRightsMapProvider, 
            ILockPolicy aicTrusteeCacheLock, CollectionDataStorage collectionDataStorage, CollectionDataStorage collectionAicDataStorage,
            IContextCreationPolicy<ISessionImportHandler, IEnumerable<HostItemKey>> importZeroSessionHandlerFactory, IContextCreationPolicy<ISessionImportHandler, DateTime, IEnumerable<HostItemKey>> importHistoricalSessionHandlerFactory,
            IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> databaseContextLockProvider, ITaskScheduler<TaskContext> taskScheduler,
            IProductInfo productInfo, CancellationToken cancellationToken, ILog logger)
        {
            this.containerId = containerId;
            // Each reference argument goes through Throw.IfNullElseReturn with its own parameter
            // name, so a failure names the argument that was passed wrong. The field receives
            // whatever that call returns.
            this.configurationProvider = Throw.IfNullElseReturn(configurationProvider, nameof(configurationProvider));
            this.containersRefreshableProvider = Throw.IfNullElseReturn(containersRefreshableProvider, nameof(containersRefreshableProvider));
            this.sitSessionsProvider = Throw.IfNullElseReturn(sitSessionsProvider, nameof(sitSessionsProvider));
            this.aicSessionsProvider = Throw.IfNullElseReturn(aicSessionsProvider, nameof(aicSessionsProvider));
            this.remoteSessionsProvider = Throw.IfNullElseReturn(remoteSessionsProvider, nameof(remoteSessionsProvider));
            this.databaseMaintainer = Throw.IfNullElseReturn(databaseMaintainer, nameof(databaseMaintainer));
            this.impersonationContextRunner = Throw.IfNullElseReturn(impersonationContextRunner, nameof(impersonationContextRunner));
            this.bulkManager = Throw.IfNullElseReturn(bulkManager, nameof(bulkManager));
            this.zeroSessionSnapshotsSynchronizer = Throw.IfNullElseReturn(zeroSessionSnapshotsSynchronizer, nameof(zeroSessionSnapshotsSynchronizer));
            this.aicSessionSnapshotsSynchronizer = Throw.IfNullElseReturn(aicSessionSnapshotsSynchronizer, nameof(aicSessionSnapshotsSynchronizer));
            this.aicTrusteeCacheLock = Throw.IfNullElseReturn(aicTrusteeCacheLock, nameof(aicTrusteeCacheLock));
            this.collectionDataStorage = Throw.IfNullElseReturn(collectionDataStorage, nameof(collectionDataStorage));
            this.collectionAicDataStorage = Throw.IfNullElseReturn(collectionAicDataStorage, nameof(collectionAicDataStorage));
            this.importZeroSessionHandlerFactory = Throw.IfNullElseReturn(importZeroSessionHandlerFactory, nameof(importZeroSessionHandlerFactory));
            this.importHistoricalSessionHandlerFactory = Throw.IfNullElseReturn(importHistoricalSessionHandlerFactory, nameof(importHistoricalSessionHandlerFactory));
            this.databaseContextLockProvider = Throw.IfNullElseReturn(databaseContextLockProvider, nameof(databaseContextLockProvider));
            this.taskScheduler = Throw.IfNullElseReturn(taskScheduler, nameof(taskScheduler));
            this.productInfo = Throw.IfNullElseReturn(productInfo, nameof(productInfo));
            this.cancellationToken = Throw.IfNullElseReturn(cancellationToken, nameof(cancellationToken));
            this.aicRightsMapProvider = Throw.IfNullElseReturn(aicRightsMapProvider, nameof(aicRightsMapProvider));
            this.logger = Throw.IfNullElseReturn(logger, nameof(logger));

        }

        /// <summary>
        /// Every property below is a read-only passthrough to a field set in the constructor, so
        /// repeated reads return the same object.
        /// </summary>
        public Guid ContainerId => this.containerId;

        public IProvider<ContainerConfiguration> ConfigurationProvider => this.configurationProvider;

        public IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> ContainersRefreshableProvider => this.containersRefreshableProvider;

        /// <summary>
        /// The field is sitSessionsProvider but the property is SitLocalSessionsProvider; the names
        /// differ, so search for both when tracing uses.
        /// </summary>
        public IProvider<IContainerSessionsExtended> SitLocalSessionsProvider => this.sitSessionsProvider;
        
        public IProvider<IContainerSessionsExtended> AicLocalSessionsProvider => this.aicSessionsProvider;

        public IProvider<IContainerSessions> RemoteSessionsProvider => this.remoteSessionsProvider;

        public IDatabaseMaintainer DatabaseMaintainer => this.databaseMaintainer;

        public IImpersonationContextRunner ImpersonationContextRunner => this.impersonationContextRunner;

        public IBulkManager<Ellavan.Common.SitLib.Upload.Importer.BulkInitContext> BulkManager => this.bulkManager;

        public ZeroSessionSnapshotsSynchronizer ZeroSessionSnapshotsSynchronizer => this.zeroSessionSnapshotsSynchronizer;

        public AicSessionSnapshotsSynchronizer AicSessionSnapshotsSynchronizer => this.aicSessionSnapshotsSynchronizer;
        
        public ILockPolicy AicTrusteeCacheLock => this.aicTrusteeCacheLock;

        public CollectionDataStorage CollectionDataStorage => this.collectionDataStorage;

        public CollectionDataStorage CollectionAicDataStorage => this.collectionAicDataStorage;

        public IContextCreationPolicy<ISessionImportHandler, IEnumerable<HostItemKey>> ImportZeroSessionHandlerFactory => this.importZeroSessionHandlerFactory;

        public IContextCreationPolicy<ISessionImportHandler, DateTime, IEnumerable<HostItemKey>> ImportHistoricalSessionHandlerFactory => this.importHistoricalSessionHandlerFactory;
        
        public IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> DatabaseContextLockProvider => this.databaseContextLockProvider;

        public ITaskScheduler<TaskContext> TaskScheduler => this.taskScheduler;

        public IProductInfo ProductInfo => this.productInfo;

        public CancellationToken CancellationToken => this.cancellationToken;

        public ILog Logger => this.logger;

        public IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> AicRightsMapProvider => this.aicRightsMapProvider;
    }
}
