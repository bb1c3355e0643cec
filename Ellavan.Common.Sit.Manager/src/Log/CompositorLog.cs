/*
 * Fans out log creation across several loggers. Each property returns a creation policy whose
 * function takes an operation key, reads the same-named policy from each component log, creates
 * one log per component with that key, and wraps the resulting array in a compositor built for
 * that log interface. Reading a property only builds the function; the components are consulted
 * when that function runs. CompositorLog itself implements the manager ILog, so it can stand
 * wherever a single log is expected, including as a component of another CompositorLog.
 */
namespace Ellavan.Common.Sit.Manager.Log
{
    using Ellavan.Common.Sit;
    using Ellavan.Common.Sit.CreationPolicy;
    using Ellavan.Common.Sit.Manager.Log.Compositor;
    // The services whose nested ILog types the policies below name (X.ILog).
    using Ellavan.Common.Sit.Manager.OperationService.Common;
    using Ellavan.Common.Sit.Manager.OperationService.Container;
    using Ellavan.Common.Sit.Manager.OperationService.Item;
    using static Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService;
    using Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession;
    using static Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService;
    // Not declared by any part and no type below comes from them (services of another version):
    // using Ellavan.Common.Sit.Manager.OperationService.Container.CreateReportOnRemoteStorageService;
    using static Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService;
    using static Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService;
    // using Ellavan.Common.Sit.Manager.OperationService.Container.RemoveZeroSession;
    using static Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService;
    using static Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService;
    using static Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService;
    using static Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService;
    using static Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService;
    using Ellavan.Common.Sit.OperationService.Keys;
    using static Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer;
    using static Ellavan.Common.Sit.OperationService.MasterOperationService;
    using static Ellavan.Common.Sit.OperationService.OperationServiceCore;
    using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;
    using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;
    using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;

    using System.Linq;

    /// <summary>
    /// Every member of the manager ILog is implemented with the same fan-out shape. A new member on
    /// that interface needs a matching property here that reads the same member from each component
    /// and builds the compositor for its return type. Reading a differently named member on the
    /// component would send that service's events to the wrong component log.
    /// </summary>
    internal class CompositorLog : Compositor<Ellavan.Common.Sit.Manager.Log.ILog>, Ellavan.Common.Sit.Manager.Log.ILog
    {
        /// <summary>
        /// The class declares no fields, so each property works only through the components passed
        /// here to the base constructor. Because of params, a call with no arguments passes an
        /// empty array rather than null.
        /// </summary>
        public CompositorLog(params Ellavan.Common.Sit.Manager.Log.ILog[] components)
            : base(components)
        {
        }

        /// <summary>
        /// Item-keyed master policy. Each read of the getter calls FunctionCreationPolicy.Create
        /// again, so nothing is cached in this class; a caller that wants to reuse one policy
        /// should keep the returned value.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> ItemMasterOperationServiceLogCreationPolicy
        {
            get
            {
                // The lambda captures this and the key. When it runs, it reads each component's
                // ItemMasterOperationServiceLogCreationPolicy at that moment and creates a log
                // from it with the same key. For example, one key and three components give three
                // child logs inside one MasterOperationServiceLogCompositor. ToArray turns those
                // results into the array that the compositor constructor receives.
                return FunctionCreationPolicy.Create<ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(operationKey => new MasterOperationServiceLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(log => log.ItemMasterOperationServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// This is the item master policy keyed by ContainerOperationKey instead. The item,
        /// container and root master logs share MasterOperationServiceLogCompositor; they differ
        /// only in the key type and in which component policy the lambda reads.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> ContainerMasterOperationServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(operationKey => new MasterOperationServiceLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(log => log.ContainerMasterOperationServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// Root variant of the master log. It takes a CommonOperationKey, like the refresh,
        /// cleaning and UI policies that follow, rather than an item or container key.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> RootCommonMasterOperationServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(operationKey => new MasterOperationServiceLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(log => log.RootCommonMasterOperationServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// The six CommonOperationKey policies from here through
        /// UpdateUIStateServiceLogCreationPolicy all return OperationServiceCore.ILog through
        /// OperationServiceCoreLogCompositor. The compositor type alone does not tell them apart;
        /// only the component property read inside each lambda does.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshConfigurationServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.RefreshConfigurationServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// The local and remote session-provider refreshes are kept as separate policies, each
        /// reading its own component policy. A component can therefore log the two refreshes
        /// through different logs.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshLocalSessionsProviderServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.RefreshLocalSessionsProviderServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshRemoteSessionsProviderServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.RefreshRemoteSessionsProviderServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// The key is passed to every component unchanged, so each component's policy receives the
        /// same CommonOperationKey that the caller gave.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshCpuThrottlerSettingsServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.RefreshCpuThrottlerSettingsServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CleanImpersonationCacheServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.CleanImpersonationCacheServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> UpdateUIStateServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.UpdateUIStateServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// This is the first policy here with a service-specific log interface. The lambda must
        /// return CleanUnavailableContainersService.ILog, so its compositor has to implement that
        /// interface, not just OperationServiceCore.ILog.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, CleanUnavailableContainersService.ILog> CleanUnavailableContainersServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, CleanUnavailableContainersService.ILog>(operationKey => new CleanUnavailableContainersServiceLogCompositor(this.ExecuteFunctionForAllComponents<CleanUnavailableContainersService.ILog>(log => log.CleanUnavailableContainersServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// Switches to ContainerOperationKey while still returning OperationServiceCore.ILog. The
        /// generic arguments fix the key type, so passing a CommonOperationKey to this policy would
        /// not compile.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> OptimizeDatabaseLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.OptimizeDatabaseLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// The full namespace path names InitiateCollectionService.ILog exactly. The compositor
        /// built in the lambda must implement that interface for the generic arguments to match.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog> InitiateCollectionServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog>(operationKey => new InitiateCollectionServiceLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog>(log => log.InitiateCollectionServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// Initiating collection for failed items uses the plain core log. The initiate-collection
        /// policy above uses a service-specific interface instead, so these two cannot share a
        /// compositor type.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> InitiateCollectionForFailedItemsServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.InitiateCollectionForFailedItemsServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// Container-keyed database availability check, built with the same shape and the core log
        /// compositor.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CheckDatabaseAvailabilityServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.CheckDatabaseAvailabilityServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// UI state synchronization per container gets its own log interface and compositor. It is
        /// separate from the common-keyed UpdateUIStateServiceLogCreationPolicy above and takes a
        /// different key type.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, SynchronizeUIStateOperationService.ILog> SynchronizeUIStateOperationServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, SynchronizeUIStateOperationService.ILog>(operationKey => new SynchronizeUIStateOperationServiceLogCompositor(this.ExecuteFunctionForAllComponents<SynchronizeUIStateOperationService.ILog>(log => log.SynchronizeUIStateOperationServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// Container-keyed; each component receives the same ContainerOperationKey and returns its
        /// own UploadZeroSessionToDatabaseService.ILog for the compositor.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, UploadZeroSessionToDatabaseService.ILog> UploadZeroSessionToDatabaseServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, UploadZeroSessionToDatabaseService.ILog>(operationKey => new UploadZeroSessionToDatabaseServiceLogCompositor(this.ExecuteFunctionForAllComponents<UploadZeroSessionToDatabaseService.ILog>(log => log.UploadZeroSessionToDatabaseServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// The local and remote removal policies share RemoveExpiredHistoricalSessionsService.ILog
        /// and its compositor. They differ only in the component property read inside the lambda,
        /// so making one lambda read the other's property would merge local and remote events into
        /// the same component logs.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, RemoveExpiredHistoricalSessionsService.ILog> RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, RemoveExpiredHistoricalSessionsService.ILog>(operationKey => new RemoveExpiredHistoricalSessionsServiceLogCompositor(this.ExecuteFunctionForAllComponents<RemoveExpiredHistoricalSessionsService.ILog>(log => log.RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// Remote counterpart, which reads
        /// RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy from each component.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, RemoveExpiredHistoricalSessionsService.ILog> RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, RemoveExpiredHistoricalSessionsService.ILog>(operationKey => new RemoveExpiredHistoricalSessionsServiceLogCompositor(this.ExecuteFunctionForAllComponents<RemoveExpiredHistoricalSessionsService.ILog>(log => log.RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// This zero-session cleanup policy and the ones below each pair a dedicated log interface
        /// with a compositor of the matching name.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, RemoveExpiredSnapshotsFromZeroSessionService.ILog> RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, RemoveExpiredSnapshotsFromZeroSessionService.ILog>(operationKey => new RemoveExpiredSnapshotsFromZeroSessionServiceLogCompositor(this.ExecuteFunctionForAllComponents<RemoveExpiredSnapshotsFromZeroSessionService.ILog>(log => log.RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        public ICreationPolicy<ContainerOperationKey, CreateHistoricalSessionOnLocalStorageService.ILog> CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, CreateHistoricalSessionOnLocalStorageService.ILog>(operationKey => new CreateHistoricalSessionOnLocalStorageServiceLogCompositor(this.ExecuteFunctionForAllComponents<CreateHistoricalSessionOnLocalStorageService.ILog>(log => log.CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// The compositor type must implement UploadHistoricalSessionOnRemoteStorageService.ILog,
        /// because that is the policy's declared result type.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, UploadHistoricalSessionOnRemoteStorageService.ILog> UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, UploadHistoricalSessionOnRemoteStorageService.ILog>(operationKey => new UploadHistoricalSessionOnRemoteStorageServiceLogCompositor(this.ExecuteFunctionForAllComponents<UploadHistoricalSessionOnRemoteStorageService.ILog>(log => log.UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        public ICreationPolicy<ContainerOperationKey, RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog> RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog>(operationKey => new RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCompositor(this.ExecuteFunctionForAllComponents<RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog>(log => log.RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// Unlike most properties here, this name has no Log before CreationPolicy. It has to match
        /// the ILog member exactly, and the lambda reads the component member of that same name.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog> RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ContainerOperationKey, RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog>(operationKey => new RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogCompositor(this.ExecuteFunctionForAllComponents<RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog>(log => log.RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// The item-keyed policies start here, and each log is created with an ItemOperationKey.
        /// The first two return the plain core log through OperationServiceCoreLogCompositor.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> ForceInitialCollectIfRequiredServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.ForceInitialCollectIfRequiredServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CleanSnapshotCollectorServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(operationKey => new OperationServiceCoreLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(log => log.CleanSnapshotCollectorServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// Snapshot collection per item has its own log interface and compositor. The same
        /// ItemOperationKey goes to every component's CollectSnapshotServiceLogCreationPolicy.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, CollectSnapshotService.ILog> CollectSnapshotServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ItemOperationKey, CollectSnapshotService.ILog>(operationKey => new CollectSnapshotServiceLogCompositor(this.ExecuteFunctionForAllComponents<CollectSnapshotService.ILog>(log => log.CollectSnapshotServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// Item-keyed, like collection. The two snapshot policies read separate component members,
        /// so each can route to its own component logs.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, UploadSnapshotToZeroSessionsService.ILog> UploadSnapshotToZeroSessionsServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<ItemOperationKey, UploadSnapshotToZeroSessionsService.ILog>(operationKey => new UploadSnapshotToZeroSessionsServiceLogCompositor(this.ExecuteFunctionForAllComponents<UploadSnapshotToZeroSessionsService.ILog>(log => log.UploadSnapshotToZeroSessionsServiceLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// The next three policies are common-keyed logs for UI status and command handling. Each
        /// wraps its children in a UIFacade-prefixed compositor that must implement the returned
        /// interface.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, IUpdateStatusDateTimeLog> UpdateStatusDateTimeLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, IUpdateStatusDateTimeLog>(operationKey => new UIFacadeUpdateStatusDateTimeLogCompositor(this.ExecuteFunctionForAllComponents<IUpdateStatusDateTimeLog>(log => log.UpdateStatusDateTimeLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// The command executor log is built the same way, from each component's
        /// CommandExecutorLogCreationPolicy.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, ICommandExecutorLog> CommandExecutorLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, ICommandExecutorLog>(operationKey => new UIFacadeCommandExecutorLogCompositor(this.ExecuteFunctionForAllComponents<ICommandExecutorLog>(log => log.CommandExecutorLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// The command handler log reads CommandHandlerLogCreationPolicy from each component and
        /// wraps the results in UIFacadeCommandHandlerLogCompositor.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, ICommandHandlerLog> CommandHandlerLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<CommonOperationKey, ICommandHandlerLog>(operationKey => new UIFacadeCommandHandlerLogCompositor(this.ExecuteFunctionForAllComponents<ICommandHandlerLog>(log => log.CommandHandlerLogCreationPolicy.Create(operationKey)).ToArray()));
            }
        }

        /// <summary>
        /// This policy takes no key. This ICreationPolicy has a single type argument and its
        /// function is parameterless, so each component's policy is called through Create with no
        /// arguments.
        /// </summary>
        public ICreationPolicy<IHistoricalSessionUploadRemoveLog> HistoricalSessionUploadRemoveLogCreationPolicy
        {
            get
            {
                // The new expression sits inside the lambda, so each run of the function builds a
                // separate compositor over the logs the components return at that time. Two Create
                // calls on the returned policy therefore give two compositors.
                return FunctionCreationPolicy.Create<IHistoricalSessionUploadRemoveLog>(() => new UIFacadeHistoricalSessionUploadRemoveLogCompositor(this.ExecuteFunctionForAllComponents<IHistoricalSessionUploadRemoveLog>(log => log.HistoricalSessionUploadRemoveLogCreationPolicy.Create()).ToArray()));
            }
        }

        /// <summary>
        /// Although its name has no CreationPolicy suffix, this is a creation policy like the rest.
        /// Like the one above, it takes no key.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer.ILog> FileOperationForcerLog
        {
            get
            {
                // FileOperationForcer.ILog is written out in full both as the policy's type
                // argument and as ExecuteFunctionForAllComponents' type argument. The compositor
                // has to implement that interface, and each component's FileOperationForcerLog is
                // read and called with no key.
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer.ILog>(() => new FileOperationForcerLogCompositor(this.ExecuteFunctionForAllComponents<Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer.ILog>(log => log.FileOperationForcerLog.Create()).ToArray()));
            }
        }
    }
}
