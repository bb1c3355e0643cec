/*
 * Wraps another log creator so that each log it returns is the inner creator's log behind a cancel
 * proxy, except the file operation forcer log, which passes through untouched. Each public policy
 * property builds a FunctionCreationPolicy around a private factory method. When a caller asks
 * that policy for a log, the factory asks the wrapped creator's policy of the same name for the
 * inner log, using the same key. The factory then passes that log to the proxy's constructor. The
 * wrapped creator is the only state; it is set once in the constructor and read again on every
 * factory call, so nothing is cached between requests.
 */
namespace Ellavan.Common.Sit.Manager.Log
{
    using System;

    using Ellavan.Common.Sit.CreationPolicy;
    using Ellavan.Common.Sit.Manager.Log.Proxy.Cancel;
    using Ellavan.Common.Sit.OperationService.Keys;
    // Inside Ellavan.Common.Sit.Manager, 'OperationService.' would bind to Manager.OperationService.
    using OperationService = Ellavan.Common.Sit.OperationService;

    /// <summary>
    /// Implements ILog by delegation, so it can stand wherever an ILog is expected. Keys reach the
    /// inner creator unchanged, and each returned log has the same interface the inner policy
    /// produces.
    /// </summary>
    internal class CancelLog : ILog
    {
        /// <summary>
        /// The inner ILog that actually builds the logs. It is non-null once construction succeeds
        /// and is never reassigned. Every factory below reads one of its policy properties when a
        /// log is requested, not when this object is built.
        /// </summary>
        private readonly ILog wrappedCreator;

        /// <summary>
        /// Keeps only a reference to the inner creator. No policies are read or created here, so
        /// building a CancelLog does no work on the inner creator.
        /// </summary>
        public CancelLog(ILog wrappedCreator)
        {
            // Failing here matters because every factory dereferences the field later. Without the
            // check, a null would only show up as a NullReferenceException when the first log is
            // requested, far from the place where the bad argument was passed.
            if (wrappedCreator == null)
            {
                throw new ArgumentNullException(nameof(wrappedCreator));
            }

            this.wrappedCreator = wrappedCreator;
        }

        #region OperationService logs

        /// <summary>
        /// Each read of this expression-bodied property calls FunctionCreationPolicy.Create again,
        /// and the same holds for every policy property below. Item-keyed master operation service
        /// logs come out wrapped in MasterOperationServiceLogCancelProxy.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, OperationService.MasterOperationService.ILog>
            ItemMasterOperationServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ItemOperationKey, OperationService.MasterOperationService.ILog>(
                CreateItemMasterOperationServiceLog);

        /// <summary>
        /// The inner log is built first, by the wrapped creator's item policy for this exact key,
        /// and only then handed to the proxy's constructor. If the inner policy throws, the
        /// exception propagates and no proxy is made.
        /// </summary>
        private OperationService.MasterOperationService.ILog
            CreateItemMasterOperationServiceLog(ItemOperationKey key)
            => new MasterOperationServiceLogCancelProxy(
                this.wrappedCreator.ItemMasterOperationServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Same master service log interface as the item variant, but keyed by
        /// ContainerOperationKey. The key type decides which of the inner creator's policies is
        /// used; the returned interface stays the same.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, OperationService.MasterOperationService.ILog>
            ContainerMasterOperationServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey, OperationService.MasterOperationService.ILog>(
                CreateContainerMasterOperationServiceLog);

        /// <summary>
        /// Passes the container key unchanged to the inner container policy and wraps the result in
        /// the same proxy class used for the item and root logs.
        /// </summary>
        private OperationService.MasterOperationService.ILog CreateContainerMasterOperationServiceLog(
            ContainerOperationKey key)
            => new MasterOperationServiceLogCancelProxy(
                this.wrappedCreator.ContainerMasterOperationServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Third master service log policy, keyed by CommonOperationKey. All three master policies
        /// share one proxy class, so a change to MasterOperationServiceLogCancelProxy affects item,
        /// container and root logs alike.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, OperationService.MasterOperationService.ILog>
            RootCommonMasterOperationServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey, OperationService.MasterOperationService.ILog>(
                CreateRootCommonMasterOperationServiceLog);

        /// <summary>
        /// Reads the inner creator's root common policy, not the item or container one, even though
        /// all three return the same interface.
        /// </summary>
        private OperationService.MasterOperationService.ILog CreateRootCommonMasterOperationServiceLog(
            CommonOperationKey key)
            => new MasterOperationServiceLogCancelProxy(
                this.wrappedCreator.RootCommonMasterOperationServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// The common-keyed policies from here through the UI state update all return the core
        /// operation service log interface and all use OperationServiceCoreLogCancelProxy. They
        /// differ only in which inner policy supplies the wrapped log.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, OperationService.OperationServiceCore.ILog>
            RefreshConfigurationServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateRefreshConfigurationServiceLog);

        /// <summary>
        /// Because this class implements ILog, adding a member to that interface forces a matching
        /// property and factory pair here. Pointing the factory at a different inner property would
        /// still compile, since the types agree, but it would wrap the wrong inner log.
        /// </summary>
        private OperationService.OperationServiceCore.ILog CreateRefreshConfigurationServiceLog(
            CommonOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.RefreshConfigurationServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Refreshing local and remote session providers uses two separate policies, although both
        /// yield the same interface and the same proxy.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, OperationService.OperationServiceCore.ILog>
            RefreshLocalSessionsProviderServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateRefreshLocalSessionsProviderServiceLog);

        /// <summary>
        /// Reads the local policy of the inner creator. Its remote counterpart below differs only
        /// in that inner property.
        /// </summary>
        private OperationService.OperationServiceCore.ILog CreateRefreshLocalSessionsProviderServiceLog(
            CommonOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.RefreshLocalSessionsProviderServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Remote counterpart of the local session provider policy above; the key passes through
        /// unchanged.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, OperationService.OperationServiceCore.ILog>
            RefreshRemoteSessionsProviderServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateRefreshRemoteSessionsProviderServiceLog);

        private OperationService.OperationServiceCore.ILog CreateRefreshRemoteSessionsProviderServiceLog(
            CommonOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.RefreshRemoteSessionsProviderServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Also a common-keyed core log. The inner creator decides what this log records; this
        /// class adds only the proxy layer.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, OperationService.OperationServiceCore.ILog>
            RefreshCpuThrottlerSettingsServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateRefreshCpuThrottlerSettingsServiceLog);

        private OperationService.OperationServiceCore.ILog CreateRefreshCpuThrottlerSettingsServiceLog(
            CommonOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.RefreshCpuThrottlerSettingsServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// The private factory's name drops the word Service that the property carries. The
        /// property and factory are tied by the delegate reference, not by name.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, OperationService.OperationServiceCore.ILog>
            CleanImpersonationCacheServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateCleanImpersonationCacheLog);

        /// <summary>
        /// Asks the inner impersonation cache policy for the log and wraps it in the generic core
        /// proxy.
        /// </summary>
        private OperationService.OperationServiceCore.ILog CreateCleanImpersonationCacheLog(
            CommonOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.CleanImpersonationCacheServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Last of the common-keyed core logs; same shape as the pairs above.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, OperationService.OperationServiceCore.ILog>
            UpdateUIStateServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateUpdateUIStateServiceLog);

        private OperationService.OperationServiceCore.ILog CreateUpdateUIStateServiceLog(
            CommonOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.UpdateUIStateServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Interfaces qualified with Manager.OperationService name logs from this namespace tree's
        /// own services. Each has its own proxy class, unlike the core and master interfaces
        /// reached through the OperationService alias.
        /// </summary>
        public ICreationPolicy<CommonOperationKey,
                Manager.OperationService.Common.CleanUnavailableContainersService.ILog>
            CleanUnavailableContainersServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey,
                Manager.OperationService.Common.CleanUnavailableContainersService.ILog>(
                CreateCleanUnavailableContainersServiceLog);

        /// <summary>
        /// The compiler checks two things here: the proxy's constructor must accept what the inner
        /// policy returns, and the proxy must be assignable to this service-specific interface.
        /// </summary>
        private Manager.OperationService.Common.CleanUnavailableContainersService.ILog
            CreateCleanUnavailableContainersServiceLog(CommonOperationKey key)
            => new CleanUnavailableContainersServiceLogCancelProxy(
                this.wrappedCreator.CleanUnavailableContainersServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Container-keyed policies start here. A ContainerOperationKey goes straight through, so
        /// the inner creator sees exactly the key the caller supplied.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, OperationService.OperationServiceCore.ILog>
            OptimizeDatabaseLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateOptimizeDatabaseLog);

        /// <summary>
        /// The database optimizing log uses the generic core proxy, not a service-specific one.
        /// </summary>
        private OperationService.OperationServiceCore.ILog CreateOptimizeDatabaseLog(
            ContainerOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.OptimizeDatabaseLogCreationPolicy.Create(key));

        /// <summary>
        /// Collection initiation has its own log interface and proxy, unlike the failed-items
        /// variant below, which uses the generic core log.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey,
                Manager.OperationService.Container.InitiateCollectionService.ILog>
            InitiateCollectionServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey,
                Manager.OperationService.Container.InitiateCollectionService.ILog>(
                CreateInitiateCollectionServiceLog);

        /// <summary>
        /// Wraps the inner collection service log; the proxy type must match this specific
        /// interface.
        /// </summary>
        private Manager.OperationService.Container.InitiateCollectionService.ILog
            CreateInitiateCollectionServiceLog(ContainerOperationKey key)
            => new InitiateCollectionServiceLogCancelProxy(
                this.wrappedCreator.InitiateCollectionServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Collection for failed items and the database availability check below both use the
        /// generic core log and proxy.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, OperationService.OperationServiceCore.ILog>
            InitiateCollectionForFailedItemsServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateInitiateCollectionForFailedItemsServiceLog);

        private OperationService.OperationServiceCore.ILog CreateInitiateCollectionForFailedItemsServiceLog(
            ContainerOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.InitiateCollectionForFailedItemsServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Checking database availability produces a core log keyed by container, built like the
        /// other core logs.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, OperationService.OperationServiceCore.ILog>
            CheckDatabaseAvailabilityServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateCheckDatabaseAvailabilityServiceLog);

        private OperationService.OperationServiceCore.ILog CreateCheckDatabaseAvailabilityServiceLog(
            ContainerOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.CheckDatabaseAvailabilityServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// UI state synchronization per container has its own interface and proxy class.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey,
                Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog>
            SynchronizeUIStateOperationServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey,
                Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog>(
                CreateSynchronizeUIStateOperationServiceLog);

        /// <summary>
        /// The inner synchronization log is built first and then wrapped.
        /// </summary>
        private Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog
            CreateSynchronizeUIStateOperationServiceLog(ContainerOperationKey key)
            => new SynchronizeUIStateOperationServiceLogCancelProxy(
                this.wrappedCreator.SynchronizeUIStateOperationServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Uploading the zero session to the database uses a service-specific interface and its
        /// matching proxy.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey,
                Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog>
            UploadZeroSessionToDatabaseServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey,
                Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog>(
                CreateUploadZeroSessionToDatabaseServiceLog);

        private Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog
            CreateUploadZeroSessionToDatabaseServiceLog(ContainerOperationKey key)
            => new UploadZeroSessionToDatabaseServiceLogCancelProxy(
                this.wrappedCreator.UploadZeroSessionToDatabaseServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Removing expired local and remote historical sessions shares one interface and one proxy
        /// class. Only the inner policy differs, so the property the caller reads decides which
        /// inner log it gets.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey,
                Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog>
            RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey,
                Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog>(
                CreateRemoveExpiredLocalHistoricalSessionsServiceLog);

        /// <summary>
        /// Reads the local inner policy. The remote factory below builds the same proxy type around
        /// the remote inner policy's log.
        /// </summary>
        private Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog
            CreateRemoveExpiredLocalHistoricalSessionsServiceLog(ContainerOperationKey key)
            => new RemoveExpiredHistoricalSessionsServiceLogCancelProxy(
                this.wrappedCreator.RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy.Create(key));

        public ICreationPolicy<ContainerOperationKey,
                Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog>
            RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey,
                Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog>(
                CreateRemoveExpiredRemoteHistoricalSessionsServiceLog);

        /// <summary>
        /// Remote variant; apart from the inner property it is identical to the local factory.
        /// </summary>
        private Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog
            CreateRemoveExpiredRemoteHistoricalSessionsServiceLog(ContainerOperationKey key)
            => new RemoveExpiredHistoricalSessionsServiceLogCancelProxy(
                this.wrappedCreator.RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// The ClearZeroSession policies here and below each have their own interface from that
        /// namespace and their own proxy class.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey,
                Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog>
            RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey,
                Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog
            >(CreateRemoveExpiredSnapshotsFromZeroSessionServiceLog);

        /// <summary>
        /// Wraps the inner log for removing expired snapshots from the zero session.
        /// </summary>
        private Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog
            CreateRemoveExpiredSnapshotsFromZeroSessionServiceLog(ContainerOperationKey key)
            => new RemoveExpiredSnapshotsFromZeroSessionServiceLogCancelProxy(
                this.wrappedCreator.RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Creating historical sessions on local storage and uploading them to remote storage use
        /// two distinct interfaces and proxies.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey,
                Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog>
            CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey,
                Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog>(
                CreateCreateHistoricalSessionOnLocalStorageServiceLog);

        private Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog
            CreateCreateHistoricalSessionOnLocalStorageServiceLog(ContainerOperationKey key)
            => new CreateHistoricalSessionOnLocalStorageServiceLogCancelProxy(
                this.wrappedCreator.CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Upload counterpart of the local-storage creation policy above; also container-keyed.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey,
                Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog>
            UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey,
                Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog>(
                CreateUploadHistoricalSessionOnRemoteStorageServiceLog);

        private Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog
            CreateUploadHistoricalSessionOnRemoteStorageServiceLog(ContainerOperationKey key)
            => new UploadHistoricalSessionOnRemoteStorageServiceLogCancelProxy(
                this.wrappedCreator.UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Second ClearZeroSession policy. The long qualified name spans lines, but it names one
        /// interface.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey,
                Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService
                    .ILog>
            RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey,
                Manager.OperationService.Container.ClearZeroSession
                    .RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog>(
                CreateRemoveDeletedItemsSnapshotsFromZeroSessionServiceLog);

        /// <summary>
        /// The inner property is read through the wrapped creator exactly as for the other
        /// ClearZeroSession logs.
        /// </summary>
        private
            Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog
            CreateRemoveDeletedItemsSnapshotsFromZeroSessionServiceLog(
                ContainerOperationKey key)
            => new RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCancelProxy(
                this.wrappedCreator
                    .RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Unlike its neighbours, this property's name ends in CreationPolicy without Log. The
        /// factory reads the inner creator through that same name, so renaming the ILog member
        /// means changing both places.
        /// </summary>
        public ICreationPolicy<
                ContainerOperationKey,
                Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog>
            RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy
            => FunctionCreationPolicy.Create<ContainerOperationKey,
                Manager.OperationService.Container.ClearZeroSession
                    .RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog>(
                CreateRemoveDublicatedSnapshotsFromZeroSessionOperationServiceLog);

        /// <summary>
        /// Wraps the inner log for the service named
        /// RemoveDublicatedSnapshotsFromZeroSessionOperationService in its matching proxy.
        /// </summary>
        private
            Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog
            CreateRemoveDublicatedSnapshotsFromZeroSessionOperationServiceLog(
                ContainerOperationKey key)
            => new RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogCancelProxy(
                this.wrappedCreator
                    .RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy.Create(key));

        /// <summary>
        /// Item-keyed policies follow. Forcing the initial collect and cleaning the snapshot
        /// collector use the generic core log and proxy.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, OperationService.OperationServiceCore.ILog>
            ForceInitialCollectIfRequiredServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ItemOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateForceInitialCollectIfRequiredServiceLog);

        private OperationService.OperationServiceCore.ILog CreateForceInitialCollectIfRequiredServiceLog(
            ItemOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.ForceInitialCollectIfRequiredServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Same shape as the force-initial-collect pair, reading the inner snapshot collector
        /// cleaning policy.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, OperationService.OperationServiceCore.ILog>
            CleanSnapshotCollectorServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ItemOperationKey, OperationService.OperationServiceCore.ILog>(
                CreateCleanSnapshotCollectorServiceLog);

        private OperationService.OperationServiceCore.ILog CreateCleanSnapshotCollectorServiceLog(
            ItemOperationKey key)
            => new OperationServiceCoreLogCancelProxy(
                this.wrappedCreator.CleanSnapshotCollectorServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Collecting snapshots per item has its own interface and proxy class.
        /// </summary>
        public ICreationPolicy<ItemOperationKey,
                Manager.OperationService.Item.CollectSnapshotService.ILog>
            CollectSnapshotServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ItemOperationKey,
                Manager.OperationService.Item.CollectSnapshotService.ILog>(
                CreateCollectSnapshotServiceLog);

        private Manager.OperationService.Item.CollectSnapshotService.ILog
            CreateCollectSnapshotServiceLog(ItemOperationKey key)
            => new CollectSnapshotServiceLogCancelProxy(
                this.wrappedCreator.CollectSnapshotServiceLogCreationPolicy.Create(key));

        /// <summary>
        /// Uploading snapshots to zero sessions is item-keyed and uses its own proxy, closing the
        /// operation service group.
        /// </summary>
        public ICreationPolicy<ItemOperationKey,
            Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog>
            UploadSnapshotToZeroSessionsServiceLogCreationPolicy
            => FunctionCreationPolicy.Create<ItemOperationKey,
                Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog>(
                CreateUploadSnapshotToZeroSessionsServiceLog);

        private Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog
            CreateUploadSnapshotToZeroSessionsServiceLog(ItemOperationKey key)
            => new UploadSnapshotToZeroSessionsServiceLogCancelProxy(
                this.wrappedCreator.UploadSnapshotToZeroSessionsServiceLogCreationPolicy.Create(key));

        #endregion

        #region UIFacade logs

        /// <summary>
        /// UI facade logs come from interfaces in the UI.StateInTimeCommand namespaces, and each
        /// has its own proxy class named with a UIFacade prefix. The writer, executor and handler
        /// policies are keyed by CommonOperationKey.
        /// </summary>
        public ICreationPolicy<CommonOperationKey,
                UI.StateInTimeCommand.Writer.IUpdateStatusDateTimeLog>
            UpdateStatusDateTimeLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey,
                UI.StateInTimeCommand.Writer.IUpdateStatusDateTimeLog>(
                CreateUpdateStatusDateTimeLog);

        private UI.StateInTimeCommand.Writer.IUpdateStatusDateTimeLog CreateUpdateStatusDateTimeLog(
            CommonOperationKey key)
            => new UIFacadeUpdateStatusDateTimeLogCancelProxy(
                this.wrappedCreator.UpdateStatusDateTimeLogCreationPolicy.Create(key));

        /// <summary>
        /// Command executor logs are keyed by the common key and wrapped in their facade proxy.
        /// </summary>
        public ICreationPolicy<CommonOperationKey,
            UI.StateInTimeCommand.Executor.ICommandExecutorLog>
            CommandExecutorLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey,
                UI.StateInTimeCommand.Executor.ICommandExecutorLog>(
                CreateCommandExecutorLog);

        private UI.StateInTimeCommand.Executor.ICommandExecutorLog
            CreateCommandExecutorLog(CommonOperationKey key)
            => new UIFacadeCommandExecutorLogCancelProxy(
                this.wrappedCreator.CommandExecutorLogCreationPolicy.Create(key));

        /// <summary>
        /// The command handler log follows the same pattern as the executor log above.
        /// </summary>
        public ICreationPolicy<CommonOperationKey,
                UI.StateInTimeCommand.Handler.ICommandHandlerLog>
            CommandHandlerLogCreationPolicy
            => FunctionCreationPolicy.Create<CommonOperationKey,
                UI.StateInTimeCommand.Handler.ICommandHandlerLog>(
                CreateCommandHandlerLog);

        private UI.StateInTimeCommand.Handler.ICommandHandlerLog
            CreateCommandHandlerLog(CommonOperationKey key)
            => new UIFacadeCommandHandlerLogCancelProxy(
                this.wrappedCreator.CommandHandlerLogCreationPolicy.Create(key));

        /// <summary>
        /// Unlike every other policy here, this one has no key type parameter. The factory takes no
        /// arguments and calls the inner policy's parameterless Create.
        /// </summary>
        public ICreationPolicy<UI.StateInTimeCommand.Executor.IHistoricalSessionUploadRemoveLog>
            HistoricalSessionUploadRemoveLogCreationPolicy
            => FunctionCreationPolicy.Create<UI.StateInTimeCommand.Executor.IHistoricalSessionUploadRemoveLog>(
                CreateHistoricalSessionUploadRemoveLog);

        /// <summary>
        /// With no key involved, every log from this policy comes from the same inner call. Any
        /// difference between successive logs rests with the inner policy.
        /// </summary>
        private UI.StateInTimeCommand.Executor.IHistoricalSessionUploadRemoveLog
            CreateHistoricalSessionUploadRemoveLog()
            => new UIFacadeHistoricalSessionUploadRemoveLogCancelProxy(
                this.wrappedCreator.HistoricalSessionUploadRemoveLogCreationPolicy.Create());

        #endregion

        #region Messaging logs

        /// <summary>
        /// The only member with no proxy. The inner creator's policy is returned as it is, so file
        /// operation forcer logs reach callers without a cancel wrapper. Because the property is
        /// expression-bodied, it re-reads the inner property on each access instead of capturing
        /// it.
        /// </summary>
        public ICreationPolicy<OperationService.Messaging.External.FileOperationForcer.ILog>
            FileOperationForcerLog
            => this.wrappedCreator.FileOperationForcerLog;

        #endregion
    }
}
