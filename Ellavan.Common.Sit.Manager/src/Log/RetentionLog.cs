/*
 * Wraps another log so that most operation-service logs it hands out are paired with a retention
 * context. Each wrapped creation-policy property builds a FunctionCreationPolicy around a private
 * Wrap method. A Wrap method first asks the inner log's matching policy for its log with the same
 * key. It then asks the retention executor to adapt that key, cast to OperationKey, and hands both
 * to a retention proxy picked by the log interface. The command executor, command handler,
 * historical session upload/remove and file operation forcer policies skip this and return the
 * inner log's policies unchanged. The class keeps nothing besides its two constructor arguments,
 * so each Wrap call builds a new inner log, a new context and a new proxy.
 */
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Manager.Log.Proxy.Retention;
using Ellavan.Common.Sit.OperationService.Keys;
using static Ellavan.Common.Sit.OperationService.MasterOperationService;
using static Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer;
using static Ellavan.Common.Sit.OperationService.OperationServiceCore;
using Ellavan.Common.Sit.RetentionExecutor;
using static Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService;
using Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession;
using static Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService;
using static Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService;
using static Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService;
using static Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService;
using static Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService;
using static Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService;
using static Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService;
using static Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;
using System;

namespace Ellavan.Common.Sit.Manager.Log
{
    /// <summary>
    /// Implements the same log interface that its constructor takes, so a RetentionLog can stand
    /// wherever the inner log is expected, and can itself be passed in as the inner log of another
    /// RetentionLog. Every member reads through innerLog. The only added behaviour is pairing
    /// created logs with contexts from retentionExecutor.
    /// </summary>
    internal class RetentionLog : ILog
    {
        /// <summary>
        /// Source of every log this class returns. Wrapped policies call into its matching policy
        /// on each request, and pass-through properties return its policies unchanged. It is set
        /// once in the constructor and is never null after it.
        /// </summary>
        private readonly ILog innerLog;

        /// <summary>
        /// Adapts each operation key into the context handed to a proxy. It is typed on
        /// OperationKey, which is why every Wrap method casts its Item, Container or Common key
        /// before calling AdaptContext. One executor adapts the keys for all proxies this log
        /// creates.
        /// </summary>
        private readonly IRetentionExecutor<OperationKey> retentionExecutor;

        /// <summary>
        /// Item-scoped master log, keyed by ItemOperationKey and routed through
        /// WrapItemMasterOperationServiceLog. The getter builds a new policy and a new delegate on
        /// every read. Callers that read it repeatedly get distinct but equivalent policy objects,
        /// and holding one policy avoids the repeated allocation.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> ItemMasterOperationServiceLogCreationPolicy
        {
            get
            {
                // The explicit Func binds the private Wrap method to this instance. Whatever holds
                // the delegate therefore also keeps this RetentionLog, and through it innerLog and
                // retentionExecutor, reachable.
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(WrapItemMasterOperationServiceLog));
            }
        }

        /// <summary>
        /// Container-scoped counterpart of the item master policy. It uses the same proxy type, but
        /// its inner log comes from the inner ContainerMasterOperationServiceLogCreationPolicy and
        /// its key is a ContainerOperationKey.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> ContainerMasterOperationServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(WrapContainerMasterOperationServiceLog));
            }
        }

        /// <summary>
        /// Master log for operations keyed by CommonOperationKey rather than by item or container.
        /// It is the third and last of the policies whose Wrap method builds a
        /// MasterOperationServiceLogRetentionProxy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> RootCommonMasterOperationServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(WrapRootCommonMasterOperationServiceLog));
            }
        }

        /// <summary>
        /// First of the Common-keyed service policies that run through UpdateUIState. All of them
        /// produce OperationServiceCore.ILog and use OperationServiceCoreLogRetentionProxy. They
        /// differ only in which inner policy supplies the log.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshConfigurationServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapRefreshConfigurationServiceLog));
            }
        }

        /// <summary>
        /// The local and remote session-provider refresh logs stay separate. Each Wrap method pulls
        /// from its own inner policy even though the proxy type is the same, so swapping the two
        /// Wrap methods would route one service's log to the other's inner log without any compile
        /// error.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshLocalSessionsProviderServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapRefreshLocalSessionsProviderServiceLog));
            }
        }

        /// <summary>
        /// Remote counterpart of the local session-provider policy, wrapped by
        /// WrapRefreshRemoteSessionsProviderServiceLog.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshRemoteSessionsProviderServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapRefreshRemoteSessionsProviderServiceLog));
            }
        }

        /// <summary>
        /// Core-log policy for the CPU throttler settings refresh, keyed by CommonOperationKey like
        /// the other refresh policies.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshCpuThrottlerSettingsServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapRefreshCpuThrottlerSettingsServiceLog));
            }
        }

        /// <summary>
        /// Core-log policy for the impersonation cache clean-up. Only the inner policy it draws
        /// from sets it apart from its neighbours.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CleanImpersonationCacheServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapCleanImpersonationCacheServiceLog));
            }
        }

        /// <summary>
        /// Last of the Common-keyed policies that yield a plain OperationServiceCore.ILog.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> UpdateUIStateServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapUpdateUIStateServiceLog));
            }
        }

        /// <summary>
        /// The first policy with a service-specific log interface. Its Wrap method returns
        /// CleanUnavailableContainersService.ILog, so it is paired with its own proxy type rather
        /// than the core one. Adding a policy for another service interface likewise needs a proxy
        /// type that implements that interface.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog> CleanUnavailableContainersServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog>(WrapCleanUnavailableContainersServiceLog));
            }
        }

        /// <summary>
        /// Container-keyed policies start here and run through the RemoveDublicated one.
        /// OptimizeDatabase still yields a plain core log and uses the core proxy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> OptimizeDatabaseLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapOptimizeDatabaseLog));
            }
        }

        /// <summary>
        /// Uses InitiateCollectionService's own log interface and
        /// InitiateCollectionServiceLogRetentionProxy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog> InitiateCollectionServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog>(WrapInitiateCollectionServiceLog));
            }
        }

        /// <summary>
        /// Despite the similar name, this policy yields a plain OperationServiceCore.ILog wrapped
        /// by the core proxy, not the InitiateCollectionService interface used just above.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> InitiateCollectionForFailedItemsServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapInitiateCollectionForFailedItemsServiceLog));
            }
        }

        /// <summary>
        /// Core-log policy for the database availability check, keyed by ContainerOperationKey.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CheckDatabaseAvailabilityServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapCheckDatabaseAvailabilityServiceLog));
            }
        }

        /// <summary>
        /// Service-specific interface, paired with
        /// SynchronizeUIStateOperationServiceLogRetentionProxy in its Wrap method.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog> SynchronizeUIStateOperationServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog>(WrapSynchronizeUIStateOperationServiceLog));
            }
        }

        /// <summary>
        /// Service-specific interface, paired with
        /// UploadZeroSessionToDatabaseServiceLogRetentionProxy in its Wrap method.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog> UploadZeroSessionToDatabaseServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog>(WrapUploadZeroSessionToDatabaseServiceLog));
            }
        }

        /// <summary>
        /// The local and remote expiry policies share RemoveExpiredHistoricalSessionsService.ILog
        /// and one proxy type. Only the inner policy they read differs, as the two Wrap methods
        /// below show.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog> RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog>(WrapRemoveExpiredLocalHistoricalSessionsServiceLog));
            }
        }

        /// <summary>
        /// Remote side of the expiry pair. It reads innerLog's
        /// RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog> RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog>(WrapRemoveExpiredRemoteHistoricalSessionsServiceLog));
            }
        }

        /// <summary>
        /// First of the policies whose interfaces live under ClearZeroSession. Each one has its own
        /// proxy type.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog> RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog>(WrapRemoveExpiredSnapshotsFromZeroSessionServiceLog));
            }
        }

        /// <summary>
        /// Service-specific interface, wrapped by
        /// CreateHistoricalSessionOnLocalStorageServiceLogRetentionProxy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog> CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog>(WrapCreateHistoricalSessionOnLocalStorageServiceLog));
            }
        }

        /// <summary>
        /// Service-specific interface, wrapped by
        /// UploadHistoricalSessionOnRemoteStorageServiceLogRetentionProxy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog> UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog>(WrapUploadHistoricalSessionOnRemoteStorageServiceLog));
            }
        }

        /// <summary>
        /// ClearZeroSession interface for removing snapshots of deleted items, with its own proxy
        /// type.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog> RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog>(WrapRemoveDeletedItemsSnapshotsFromZeroSessionServiceLog));
            }
        }

        /// <summary>
        /// This name ends in ServiceCreationPolicy rather than ServiceLogCreationPolicy. The inner
        /// log exposes the member under the same name, and
        /// WrapRemoveDublicatedSnapshotsFromZeroSessionOperationServiceLog reads it, so renaming
        /// only one side breaks the build.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog> RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog>(WrapRemoveDublicatedSnapshotsFromZeroSessionOperationServiceLog));
            }
        }

        /// <summary>
        /// Item-keyed policies start here; all of them take ItemOperationKey. This one and
        /// CleanSnapshotCollector produce core logs wrapped by the core proxy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> ForceInitialCollectIfRequiredServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapForceInitialCollectIfRequiredServiceLog));
            }
        }

        /// <summary>
        /// Item-keyed core-log policy, wrapped by WrapCleanSnapshotCollectorServiceLog.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CleanSnapshotCollectorServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(WrapCleanSnapshotCollectorServiceLog));
            }
        }

        /// <summary>
        /// Item-keyed policy with CollectSnapshotService's own interface and proxy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog> CollectSnapshotServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog>(WrapCollectSnapshotServiceLog));
            }
        }

        /// <summary>
        /// Item-keyed policy with UploadSnapshotToZeroSessionsService's own interface and proxy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog> UploadSnapshotToZeroSessionsServiceLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog>(new Func<Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog>(WrapUploadSnapshotToZeroSessionsServiceLog));
            }
        }

        /// <summary>
        /// Last wrapped policy. It is keyed by CommonOperationKey, produces
        /// IUpdateStatusDateTimeLog and is wrapped by UpdateStatusDateTimeLogRetentionProxy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, IUpdateStatusDateTimeLog> UpdateStatusDateTimeLogCreationPolicy
        {
            get
            {
                return FunctionCreationPolicy.Create<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, IUpdateStatusDateTimeLog>(new Func<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, IUpdateStatusDateTimeLog>(WrapUpdateStatusDateTimeLog));
            }
        }

        /// <summary>
        /// Pass-through. It returns the inner policy itself, so logs created through it get no
        /// retention proxy and no AdaptContext call. Unlike the wrapped getters, it allocates
        /// nothing and returns whatever object innerLog returns.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, ICommandExecutorLog> CommandExecutorLogCreationPolicy
        {
            get
            {
                return this.innerLog.CommandExecutorLogCreationPolicy;
            }
        }

        /// <summary>
        /// Pass-through like the command executor policy. Command handler logs reach callers
        /// exactly as innerLog creates them.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey, ICommandHandlerLog> CommandHandlerLogCreationPolicy
        {
            get
            {
                return this.innerLog.CommandHandlerLogCreationPolicy;
            }
        }

        /// <summary>
        /// This policy takes a single type argument and no operation key, so there is no key here
        /// for AdaptContext. It is returned from innerLog unchanged.
        /// </summary>
        public ICreationPolicy<IHistoricalSessionUploadRemoveLog> HistoricalSessionUploadRemoveLogCreationPolicy
        {
            get
            {
                return this.innerLog.HistoricalSessionUploadRemoveLogCreationPolicy;
            }
        }

        /// <summary>
        /// Although its name lacks the CreationPolicy suffix, this is a creation policy too. It is
        /// passed through from innerLog without a proxy.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer.ILog> FileOperationForcerLog
        {
            get
            {
                return this.innerLog.FileOperationForcerLog;
            }
        }

        /// <summary>
        /// Both arguments are required. A null for either throws ArgumentNullException naming that
        /// parameter before any field is set, so a built instance never holds a null dependency and
        /// the Wrap methods need no null checks.
        /// </summary>
        public RetentionLog(ILog log, IRetentionExecutor<OperationKey> retentionExecutor)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            if (retentionExecutor == null)
            {
                throw new ArgumentNullException("retentionExecutor");
            }
            // Stored as given. The inner log is not asked for any policy here, so its policies are
            // read afresh on every Wrap call, and each call picks up whatever innerLog returns at
            // that moment.
            this.innerLog = log;
            this.retentionExecutor = retentionExecutor;
        }

        /// <summary>
        /// Reached through the policy from ItemMasterOperationServiceLogCreationPolicy. Example:
        /// for an item key K, innerLog's item master policy creates log L for K,
        /// AdaptContext((OperationKey)K) yields context C, and the result is a
        /// MasterOperationServiceLogRetentionProxy over L and C.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.MasterOperationService.ILog WrapItemMasterOperationServiceLog(Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey operationContext)
        {
            // C# evaluates arguments left to right, so the inner log is created before
            // AdaptContext runs. If the inner Create throws, no context is adapted and no proxy is
            // built.
            return new MasterOperationServiceLogRetentionProxy(this.innerLog.ItemMasterOperationServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Same two steps with a ContainerOperationKey. The one key value goes to both the inner
        /// policy and AdaptContext, so the log and the context in the proxy belong to the same
        /// operation.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.MasterOperationService.ILog WrapContainerMasterOperationServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new MasterOperationServiceLogRetentionProxy(this.innerLog.ContainerMasterOperationServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Common-keyed master log. It takes the same path as the item and container versions,
        /// differing only in key type and inner policy.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.MasterOperationService.ILog WrapRootCommonMasterOperationServiceLog(Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey operationContext)
        {
            return new MasterOperationServiceLogRetentionProxy(this.innerLog.RootCommonMasterOperationServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Pattern shared by every core-log Wrap method: create the inner core log for the key,
        /// adapt the same key, and wrap both in OperationServiceCoreLogRetentionProxy. The wrapper
        /// is the same whatever the key type.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapRefreshConfigurationServiceLog(Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.RefreshConfigurationServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Reads the local session-provider inner policy. Keep it distinct from the remote one
        /// below.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapRefreshLocalSessionsProviderServiceLog(Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.RefreshLocalSessionsProviderServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Reads the remote session-provider inner policy, in contrast to the local one above.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapRefreshRemoteSessionsProviderServiceLog(Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.RefreshRemoteSessionsProviderServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Core-log wrap for the CPU throttler settings refresh, keyed by CommonOperationKey.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapRefreshCpuThrottlerSettingsServiceLog(Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.RefreshCpuThrottlerSettingsServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Core-log wrap for the impersonation cache clean-up.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapCleanImpersonationCacheServiceLog(Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.CleanImpersonationCacheServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Core-log wrap for the UI state update. It is the last Common-keyed method that uses the
        /// core proxy.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapUpdateUIStateServiceLog(Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.UpdateUIStateServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Service-specific wrap. The proxy type matches the interface the inner policy returns, so
        /// the result keeps that interface for callers.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog WrapCleanUnavailableContainersServiceLog(Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey operationContext)
        {
            return new CleanUnavailableContainersServiceLogRetentionProxy(this.innerLog.CleanUnavailableContainersServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Container-keyed, yet it still produces a core log. The cast to OperationKey works the
        /// same way for container keys as for common ones.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapOptimizeDatabaseLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.OptimizeDatabaseLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Service-specific wrap for InitiateCollectionService, using its dedicated proxy.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog WrapInitiateCollectionServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new InitiateCollectionServiceLogRetentionProxy(this.innerLog.InitiateCollectionServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Core-log wrap. Its inner policy is the failed-items one, not
        /// InitiateCollectionServiceLogCreationPolicy.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapInitiateCollectionForFailedItemsServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.InitiateCollectionForFailedItemsServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Core-log wrap for the database availability check, keyed by ContainerOperationKey.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapCheckDatabaseAvailabilityServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.CheckDatabaseAvailabilityServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Service-specific wrap, using SynchronizeUIStateOperationServiceLogRetentionProxy.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog WrapSynchronizeUIStateOperationServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new SynchronizeUIStateOperationServiceLogRetentionProxy(this.innerLog.SynchronizeUIStateOperationServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Service-specific wrap for uploading the zero session to the database.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog WrapUploadZeroSessionToDatabaseServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new UploadZeroSessionToDatabaseServiceLogRetentionProxy(this.innerLog.UploadZeroSessionToDatabaseServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Local expiry. It reads the local inner policy but builds the same proxy type as the
        /// remote one.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog WrapRemoveExpiredLocalHistoricalSessionsServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new RemoveExpiredHistoricalSessionsServiceLogRetentionProxy(this.innerLog.RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Remote expiry. Only the inner policy name separates this method from the local one
        /// above.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog WrapRemoveExpiredRemoteHistoricalSessionsServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new RemoveExpiredHistoricalSessionsServiceLogRetentionProxy(this.innerLog.RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// ClearZeroSession wrap for expired snapshots, using its own proxy type.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog WrapRemoveExpiredSnapshotsFromZeroSessionServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new RemoveExpiredSnapshotsFromZeroSessionServiceLogRetentionProxy(this.innerLog.RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Service-specific wrap for creating a historical session on local storage.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog WrapCreateHistoricalSessionOnLocalStorageServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new CreateHistoricalSessionOnLocalStorageServiceLogRetentionProxy(this.innerLog.CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Service-specific wrap for uploading a historical session to remote storage.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog WrapUploadHistoricalSessionOnRemoteStorageServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new UploadHistoricalSessionOnRemoteStorageServiceLogRetentionProxy(this.innerLog.UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// ClearZeroSession wrap for snapshots of deleted items.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog WrapRemoveDeletedItemsSnapshotsFromZeroSessionServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogRetentionProxy(this.innerLog.RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Reads the inner member named
        /// RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy, without "Log" in
        /// the name. This method's own name does include it.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog WrapRemoveDublicatedSnapshotsFromZeroSessionOperationServiceLog(Ellavan.Common.Sit.OperationService.Keys.ContainerOperationKey operationContext)
        {
            return new RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogRetentionProxy(this.innerLog.RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Item-keyed core-log wrap. ItemOperationKey is cast to OperationKey the same way as the
        /// other key types.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapForceInitialCollectIfRequiredServiceLog(Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.ForceInitialCollectIfRequiredServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Item-keyed core-log wrap for the snapshot collector clean-up.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog WrapCleanSnapshotCollectorServiceLog(Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey operationContext)
        {
            return new OperationServiceCoreLogRetentionProxy(this.innerLog.CleanSnapshotCollectorServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Item-keyed wrap with CollectSnapshotService's own proxy.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog WrapCollectSnapshotServiceLog(Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey operationContext)
        {
            return new CollectSnapshotServiceLogRetentionProxy(this.innerLog.CollectSnapshotServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Item-keyed wrap with UploadSnapshotToZeroSessionsService's own proxy.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog WrapUploadSnapshotToZeroSessionsServiceLog(Ellavan.Common.Sit.OperationService.Keys.ItemOperationKey operationContext)
        {
            return new UploadSnapshotToZeroSessionsServiceLogRetentionProxy(this.innerLog.UploadSnapshotToZeroSessionsServiceLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }

        /// <summary>
        /// Common-keyed wrap that returns IUpdateStatusDateTimeLog rather than an operation-service
        /// ILog. It follows the same create, adapt and wrap order as every other Wrap method here.
        /// </summary>
        private IUpdateStatusDateTimeLog WrapUpdateStatusDateTimeLog(Ellavan.Common.Sit.OperationService.Keys.CommonOperationKey operationContext)
        {
            return new UpdateStatusDateTimeLogRetentionProxy(this.innerLog.UpdateStatusDateTimeLogCreationPolicy.Create(operationContext), this.retentionExecutor.AdaptContext((OperationKey)operationContext));
        }
    }
}
