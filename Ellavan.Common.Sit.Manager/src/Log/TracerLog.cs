/*
 * Builds the log objects that the operation services and the UI command classes write to, each one
 * an adapter class wrapped around a tracer. Every public property returns a new
 * FunctionCreationPolicy built around a private method, so callers receive a creation policy
 * rather than a ready log. Most of those methods get a tracer from the injected factory, pass the
 * operation key to Decorate and wrap the result in the adapter that matches the requested log
 * interface. The tracer is the item's, the container's, the common main tracer or the common
 * context tracer named UI, depending on the key type and the consumer. The factory field is the
 * only state, and every method reads it.
 */
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Manager.Log.Tracer;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Keys;
using static Ellavan.Common.Sit.OperationService.MasterOperationService;
using static Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer;
using static Ellavan.Common.Sit.OperationService.OperationServiceCore;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.Tracer.Factory;

namespace Ellavan.Common.Sit.Manager.Log
{
    /// <summary>
    /// Implements ILog by exposing one creation policy per log interface. MasterOperationService,
    /// OperationServiceCore and FileOperationForcer are imported with using static and each brings
    /// in a nested type called ILog, so the members spell out the full name of the ILog they mean.
    /// </summary>
    internal class TracerLog : ILog
    {
        #region
        /// <summary>
        /// Every tracer this class hands out comes from this factory. It is readonly, so all
        /// policies built from one TracerLog use the same factory for its whole lifetime.
        /// </summary>
        private readonly ITracerFactory tracerFactory;
        #endregion

        #region Ñîçäàíèå ýêçåìïëÿðà TracerLog
        /// <summary>
        /// The factory is stored as given, with no null check. A null factory therefore surfaces
        /// later, as a NullReferenceException the first time a policy invokes one of the private
        /// methods below.
        /// </summary>
        public TracerLog(ITracerFactory tracerFactory)
        {
            // Nothing else is set up here; the policies read this field when they run, not when
            // the object is constructed.
            this.tracerFactory = tracerFactory;
        }
        #endregion

        #region ItemMasterOperationServiceLogCreationPolicy
        /// <summary>
        /// This is expression-bodied, so every read of the property builds a new policy object
        /// around GetItemMasterOperationServiceLog. Callers that want one shared policy must keep
        /// the instance they receive.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> ItemMasterOperationServiceLogCreationPolicy => new FunctionCreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(GetItemMasterOperationServiceLog);
        #endregion

        #region GetItemMasterOperationServiceLog
        /// <summary>
        /// It reads ItemKey from the argument, so a null itemOperationKey throws
        /// NullReferenceException before the tracer factory is called. Each call creates a new
        /// MasterOperationServiceLogTracer.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.MasterOperationService.ILog GetItemMasterOperationServiceLog(ItemOperationKey itemOperationKey)
        {
            // The base tracer is chosen by ItemKey alone, while Decorate receives the whole
            // operation key. Two different operations on the same item therefore start from the
            // tracer the factory returns for that item and differ only in the key given to
            // Decorate.
            ITracer tracer = tracerFactory.GetItemMainTracer(itemOperationKey.ItemKey).Decorate(itemOperationKey);
            // The adapter receives only the decorated tracer. The operation key reaches it through
            // Decorate, not as a separate argument.
            MasterOperationServiceLogTracer result = new MasterOperationServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region ContainerMasterOperationServiceLogCreationPolicy
        /// <summary>
        /// This follows the same pattern as the item policy but is keyed by ContainerOperationKey.
        /// Each read of the property again builds a new policy object.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> ContainerMasterOperationServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(GetContainerMasterOperationServiceLog);
        #endregion

        #region GetContainerMasterOperationServiceLog
        /// <summary>
        /// It resolves the tracer through ContainerKey, so a null containerOperationKey throws
        /// NullReferenceException here.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.MasterOperationService.ILog GetContainerMasterOperationServiceLog(ContainerOperationKey containerOperationKey)
        {
            // The tracer is looked up by ContainerKey and then decorated with the full key. It
            // feeds the same MasterOperationServiceLogTracer adapter that the item path uses, so
            // item and container master logs differ only in the tracer behind them.
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            MasterOperationServiceLogTracer result = new MasterOperationServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region RootCommonMasterOperationServiceLogCreationPolicy
        /// <summary>
        /// This is the root variant for operations keyed by CommonOperationKey, which carries no
        /// item or container to select a tracer by.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog> RootCommonMasterOperationServiceLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(GetRootCommonMasterOperationServiceLog);
        #endregion

        #region GetRootCommonMasterOperationServiceLog
        /// <summary>
        /// Unlike the item and container versions, it reads no member of the key. The key goes to
        /// Decorate as it is, so a null key is not rejected here.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.MasterOperationService.ILog GetRootCommonMasterOperationServiceLog(CommonOperationKey commonOperationKey)
        {
            // The common main tracer takes no argument, so every common-key operation starts from
            // the tracer the factory returns for that call and is told apart only by the key given
            // to Decorate.
            ITracer tracer = tracerFactory.GetCommonMainTracer().Decorate(commonOperationKey);
            // RootMasterOperationServiceLogTracer is created only here. Every other master log in
            // this class uses MasterOperationServiceLogTracer.
            RootMasterOperationServiceLogTracer result = new RootMasterOperationServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region CommonOperationServiceLogCreationPolicy
        /// <summary>
        /// This is the plain OperationServiceCore log for common-key services. Several policies
        /// below return this same interface, each through its own private method.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CommonOperationServiceLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(GetCommonOperationServiceLog);
        #endregion

        #region GetCommonOperationServiceLog
        /// <summary>
        /// It builds a new OperationServiceCoreLogTracer around the common main tracer decorated
        /// with the key. The refresh, clean and UI-state methods that follow repeat this body
        /// exactly.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog GetCommonOperationServiceLog(CommonOperationKey commonOperationKey)
        {
            ITracer tracer = tracerFactory.GetCommonMainTracer().Decorate(commonOperationKey);
            OperationServiceCoreLogTracer result = new OperationServiceCoreLogTracer(tracer);
            return result;
        }
        #endregion

        #region RefreshConfigurationServiceLogCreationPolicy
        /// <summary>
        /// It returns the same interface as CommonOperationServiceLogCreationPolicy but delegates
        /// to its own method, so the two can be changed independently.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshConfigurationServiceLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(GetRefreshConfigurationServiceLog);
        #endregion

        #region GetRefreshConfigurationServiceLog
        /// <summary>
        /// The body is identical to GetCommonOperationServiceLog. A change here affects only
        /// RefreshConfigurationServiceLogCreationPolicy.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog GetRefreshConfigurationServiceLog(CommonOperationKey commonOperationKey)
        {
            ITracer tracer = tracerFactory.GetCommonMainTracer().Decorate(commonOperationKey);
            OperationServiceCoreLogTracer result = new OperationServiceCoreLogTracer(tracer);
            return result;
        }
        #endregion

        #region RefreshLocalSessionsProviderServiceLogCreationPolicy
        /// <summary>
        /// This is the policy for the local sessions refresh, keyed by CommonOperationKey and typed
        /// as the core log interface.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshLocalSessionsProviderServiceLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(GetRefreshLocalSessionsProviderServiceLog);
        #endregion

        #region GetRefreshLocalSessionsProviderServiceLog
        /// <summary>
        /// It uses the common main tracer decorated with the key and the core adapter; nothing here
        /// sets it apart from the remote counterpart below.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog GetRefreshLocalSessionsProviderServiceLog(CommonOperationKey commonOperationKey)
        {
            ITracer tracer = tracerFactory.GetCommonMainTracer().Decorate(commonOperationKey);
            OperationServiceCoreLogTracer result = new OperationServiceCoreLogTracer(tracer);
            return result;
        }
        #endregion

        #region RefreshRemoteSessionsProviderServiceLogCreationPolicy
        /// <summary>
        /// This is the remote counterpart of the policy above, with the same key type and the same
        /// interface, backed by a separate private method.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshRemoteSessionsProviderServiceLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(GetRefreshRemoteSessionsProviderServiceLog);
        #endregion

        #region GetRefreshRemoteSessionsProviderServiceLog
        /// <summary>
        /// The local and remote refresh logs are built the same way, so any distinction between
        /// them in the trace must come from the key passed to Decorate.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog GetRefreshRemoteSessionsProviderServiceLog(CommonOperationKey commonOperationKey)
        {
            ITracer tracer = tracerFactory.GetCommonMainTracer().Decorate(commonOperationKey);
            OperationServiceCoreLogTracer result = new OperationServiceCoreLogTracer(tracer);
            return result;
        }
        #endregion

        #region RefreshCpuThrottlerSettingsServiceLogCreationPolicy
        /// <summary>
        /// The only difference from its neighbours is the method name,
        /// GetRefreshCpuThrottlerSettingsServiceLogTracer, which carries a Tracer suffix.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> RefreshCpuThrottlerSettingsServiceLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(GetRefreshCpuThrottlerSettingsServiceLogTracer);
        #endregion

        #region GetRefreshCpuThrottlerSettingsServiceLogTracer
        /// <summary>
        /// It builds the core adapter from the common main tracer decorated with the key; each call
        /// yields a new adapter.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog GetRefreshCpuThrottlerSettingsServiceLogTracer(CommonOperationKey commonOperationKey)
        {
            ITracer tracer = tracerFactory.GetCommonMainTracer().Decorate(commonOperationKey);
            OperationServiceCoreLogTracer result = new OperationServiceCoreLogTracer(tracer);
            return result;
        }
        #endregion

        #region CleanImpersonationCacheServiceLogCreationPolicy
        /// <summary>
        /// This policy produces a core log for the impersonation cache cleanup, keyed by
        /// CommonOperationKey.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CleanImpersonationCacheServiceLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(GetCleanImpersonationCacheServiceLog);
        #endregion

        #region GetCleanImpersonationCacheServiceLog
        /// <summary>
        /// The body matches the other common-key core methods. The adapter depends only on the
        /// tracer it receives.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog GetCleanImpersonationCacheServiceLog(CommonOperationKey commonOperationKey)
        {
            ITracer tracer = tracerFactory.GetCommonMainTracer().Decorate(commonOperationKey);
            OperationServiceCoreLogTracer result = new OperationServiceCoreLogTracer(tracer);
            return result;
        }
        #endregion

        #region UpdateUIStateServiceLogCreationPolicy
        /// <summary>
        /// The UI-state update log is built on the common main tracer, not on the UI context tracer
        /// used by the UI facade logs further down.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> UpdateUIStateServiceLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(GetUpdateUIStateServiceLog);
        #endregion

        #region GetUpdateUIStateServiceLog
        /// <summary>
        /// Keep this on GetCommonMainTracer when editing: switching it to GetCommonContextTracer
        /// would move its entries to the UI context.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog GetUpdateUIStateServiceLog(CommonOperationKey commonOperationKey)
        {
            ITracer tracer = tracerFactory.GetCommonMainTracer().Decorate(commonOperationKey);
            OperationServiceCoreLogTracer result = new OperationServiceCoreLogTracer(tracer);
            return result;
        }
        #endregion

        #region CleanUnavailableContainersServiceLogCreationPolicy
        /// <summary>
        /// This returns the service-specific CleanUnavailableContainersService log interface rather
        /// than the core one, so it needs a dedicated adapter.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog> CleanUnavailableContainersServiceLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog>(GetCleanUnavailableContainersServiceLog);
        #endregion

        #region GetCleanUnavailableContainersServiceLog
        /// <summary>
        /// It follows the same common-key path as the core logs; only the adapter type changes.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog GetCleanUnavailableContainersServiceLog(CommonOperationKey commonOperationKey)
        {
            ITracer tracer = tracerFactory.GetCommonMainTracer().Decorate(commonOperationKey);
            // CleanUnavailableContainersServiceLogTracer must implement the service's own ILog for
            // this return to compile.
            CleanUnavailableContainersServiceLogTracer result = new CleanUnavailableContainersServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region OptimizeDatabaseLogCreationPolicy
        /// <summary>
        /// This policy is keyed by container but hands out the core log interface, so database
        /// optimisation shares the core adapter with common-key services.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> OptimizeDatabaseLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(GetOptimizeDatabaseLog);
        #endregion

        #region GetOptimizeDatabaseLog
        /// <summary>
        /// It reads ContainerKey, so a null key throws NullReferenceException before any tracer is
        /// created.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog GetOptimizeDatabaseLog(ContainerOperationKey containerOperationKey)
        {
            // The container tracer is decorated with the full ContainerOperationKey, not just
            // ContainerKey, so the adapter's tracer has the whole key available.
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            OperationServiceCoreLogTracer result = new OperationServiceCoreLogTracer(tracer);
            return result;
        }
        #endregion

        #region InitiateCollectionServiceLogCreationPolicy
        /// <summary>
        /// This returns InitiateCollectionService's own log interface for a container operation.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog> InitiateCollectionServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog>(GetInitiateCollectionServiceLog);
        #endregion

        #region GetInitiateCollectionServiceLog
        /// <summary>
        /// The lookup and Decorate steps match the other container methods; the result is wrapped
        /// in InitiateCollectionServiceLogTracer.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog GetInitiateCollectionServiceLog(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            InitiateCollectionServiceLogTracer result = new InitiateCollectionServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region InitiateCollectionForFailedItemsServiceLogCreationPolicy
        /// <summary>
        /// The failed-items variant of collection uses the core log interface, not
        /// InitiateCollectionService.ILog, even though the names are close.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> InitiateCollectionForFailedItemsServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(GetInitiateCollectionForFailedItemsServiceLog);
        #endregion

        #region GetInitiateCollectionForFailedItemsServiceLog
        /// <summary>
        /// The body is the standard container-to-core pattern: container tracer, Decorate with the
        /// key, OperationServiceCoreLogTracer.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog GetInitiateCollectionForFailedItemsServiceLog(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            OperationServiceCoreLogTracer result = new OperationServiceCoreLogTracer(tracer);
            return result;
        }
        #endregion

        #region CheckDatabaseAvailabilityServiceLogCreationPolicy
        /// <summary>
        /// This is the database availability check log, keyed by container and typed as the core
        /// interface.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CheckDatabaseAvailabilityServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog>(GetCheckDatabaseAvailabilityServiceLog);
        #endregion

        #region GetCheckDatabaseAvailabilityServiceLog
        /// <summary>
        /// It is identical in shape to GetOptimizeDatabaseLog; each call returns a new core
        /// adapter.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog GetCheckDatabaseAvailabilityServiceLog(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            OperationServiceCoreLogTracer result = new OperationServiceCoreLogTracer(tracer);
            return result;
        }
        #endregion

        #region SynchronizeUIStateOperationServiceLogCreationPolicy
        /// <summary>
        /// This returns SynchronizeUIStateOperationService's own log interface for a
        /// container-scoped UI sync.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog> SynchronizeUIStateOperationServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog>(GetSynchronizeUIStateOperationServiceLogTracer);
        #endregion

        #region GetSynchronizeUIStateOperationServiceLogTracer
        /// <summary>
        /// It uses the container main tracer, while the common-key UpdateUIStateServiceLog uses the
        /// common main tracer.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog GetSynchronizeUIStateOperationServiceLogTracer(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            SynchronizeUIStateOperationServiceLogTracer result = new SynchronizeUIStateOperationServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region UploadZeroSessionToDatabaseServiceLogCreationPolicy
        /// <summary>
        /// This is the zero-session upload log per container, with its own interface and adapter.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog> UploadZeroSessionToDatabaseServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog>(GetUploadZeroSessionToDatabaseServiceLog);
        #endregion

        #region GetUploadZeroSessionToDatabaseServiceLog
        /// <summary>
        /// It resolves the container tracer and decorates it with the key before wrapping. The
        /// adapter never sees the raw, undecorated tracer.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog GetUploadZeroSessionToDatabaseServiceLog(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            UploadZeroSessionToDatabaseServiceLogTracer result = new UploadZeroSessionToDatabaseServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy
        /// <summary>
        /// The local and remote expired-session policies share the
        /// RemoveExpiredHistoricalSessionsService.ILog interface.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog> RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog>(GetRemoveExpiredLocalHistoricalSessionsServiceLogTracer);
        #endregion

        #region GetRemoveExpiredLocalHistoricalSessionsServiceLogTracer
        /// <summary>
        /// It builds a RemoveExpiredHistoricalSessionsServiceLogTracer from the decorated container
        /// tracer.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog GetRemoveExpiredLocalHistoricalSessionsServiceLogTracer(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            RemoveExpiredHistoricalSessionsServiceLogTracer result = new RemoveExpiredHistoricalSessionsServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy
        /// <summary>
        /// This is the remote twin of the policy above, with the same interface, key type and
        /// adapter.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog> RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog>(GetRemoveExpiredRemoteHistoricalSessionsServiceLogTracer);
        #endregion

        #region GetRemoveExpiredRemoteHistoricalSessionsServiceLogTracer
        /// <summary>
        /// The body matches the local version exactly. Nothing in this class tells local removals
        /// from remote ones, so any difference must come from the key or from the service.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog GetRemoveExpiredRemoteHistoricalSessionsServiceLogTracer(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            RemoveExpiredHistoricalSessionsServiceLogTracer result = new RemoveExpiredHistoricalSessionsServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy
        /// <summary>
        /// This is the first of three policies for ClearZeroSession services. Each one has its own
        /// log interface and adapter.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog> RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog>(GetRemoveExpiredSnapshotsFromZeroSessionServiceLog);
        #endregion

        #region GetRemoveExpiredSnapshotsFromZeroSessionServiceLog
        /// <summary>
        /// It decorates the container tracer with the key and wraps it for expired-snapshot
        /// removal.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog GetRemoveExpiredSnapshotsFromZeroSessionServiceLog(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            RemoveExpiredSnapshotsFromZeroSessionServiceLogTracer result = new RemoveExpiredSnapshotsFromZeroSessionServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy
        /// <summary>
        /// This log interface belongs to creating a historical session on local storage, scoped to
        /// a container.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog> CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog>(GetCreateHistoricalSessionOnLocalStorageServiceLog);
        #endregion

        #region GetCreateHistoricalSessionOnLocalStorageServiceLog
        /// <summary>
        /// It follows the standard container path: lookup by ContainerKey, Decorate, then a new
        /// CreateHistoricalSessionOnLocalStorageServiceLogTracer.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog GetCreateHistoricalSessionOnLocalStorageServiceLog(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            CreateHistoricalSessionOnLocalStorageServiceLogTracer result = new CreateHistoricalSessionOnLocalStorageServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy
        /// <summary>
        /// This is the companion policy for uploading a historical session to remote storage, with
        /// its own interface.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog> UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog>(GetUploadHistoricalSessionOnRemoteStorageServiceLog);
        #endregion

        #region GetUploadHistoricalSessionOnRemoteStorageServiceLog
        /// <summary>
        /// The construction is the same as the local-storage method; only the adapter class
        /// differs.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog GetUploadHistoricalSessionOnRemoteStorageServiceLog(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            UploadHistoricalSessionOnRemoteStorageServiceLogTracer result = new UploadHistoricalSessionOnRemoteStorageServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy
        /// <summary>
        /// This is the second ClearZeroSession policy, for snapshots of deleted items.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog> RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog>(GetRemoveDeletedItemsSnapshotsFromZeroSessionServiceLog);
        #endregion

        #region GetRemoveDeletedItemsSnapshotsFromZeroSessionServiceLog
        /// <summary>
        /// It builds a new RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogTracer on each call
        /// from the decorated container tracer.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog GetRemoveDeletedItemsSnapshotsFromZeroSessionServiceLog(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogTracer result = new RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy
        /// <summary>
        /// This is the third ClearZeroSession policy. Unlike its neighbours it omits Log before
        /// CreationPolicy in the property name, and callers must use that exact name.
        /// </summary>
        public ICreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog> RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy => new FunctionCreationPolicy<ContainerOperationKey, Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog>(GetRemoveDublicatedSnapshotsFromZeroSessionOperationServiceLog);
        #endregion

        #region GetRemoveDublicatedSnapshotsFromZeroSessionOperationServiceLog
        /// <summary>
        /// The construction matches the other ClearZeroSession methods: container tracer, Decorate
        /// with the key, then the service-specific adapter.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog GetRemoveDublicatedSnapshotsFromZeroSessionOperationServiceLog(ContainerOperationKey containerOperationKey)
        {
            ITracer tracer = tracerFactory.GetContainerMainTracer(containerOperationKey.ContainerKey).Decorate(containerOperationKey);
            RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogTracer result = new RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region ForceInitialCollectIfRequiredServiceLogCreationPolicy
        /// <summary>
        /// The policy is created over MasterOperationService.ILog but exposed as an
        /// OperationServiceCore.ILog policy. This compiles only because that conversion is allowed,
        /// so changing either type argument needs care.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> ForceInitialCollectIfRequiredServiceLogCreationPolicy => new FunctionCreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(GetForceInitialCollectIfRequiredServiceLog);
        #endregion

        #region GetForceInitialCollectIfRequiredServiceLog
        /// <summary>
        /// It is the same body as GetItemMasterOperationServiceLog: item main tracer, Decorate with
        /// the key, MasterOperationServiceLogTracer.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.MasterOperationService.ILog GetForceInitialCollectIfRequiredServiceLog(ItemOperationKey itemOperationKey)
        {
            ITracer tracer = tracerFactory.GetItemMainTracer(itemOperationKey.ItemKey).Decorate(itemOperationKey);
            MasterOperationServiceLogTracer result = new MasterOperationServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region CleanSnapshotCollectorServiceLogCreationPolicy
        /// <summary>
        /// This has the same type arrangement as the policy above: built for the master log,
        /// exposed as the core log.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog> CleanSnapshotCollectorServiceLogCreationPolicy => new FunctionCreationPolicy<ItemOperationKey, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog>(GetCleanSnapshotCollectorLog);
        #endregion

        #region GetCleanSnapshotCollectorServiceLog
        /// <summary>
        /// The region above it names GetCleanSnapshotCollectorServiceLog, but the method is
        /// GetCleanSnapshotCollectorLog; the policy refers to this name.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.MasterOperationService.ILog GetCleanSnapshotCollectorLog(ItemOperationKey itemOperationKey)
        {
            ITracer tracer = tracerFactory.GetItemMainTracer(itemOperationKey.ItemKey).Decorate(itemOperationKey);
            MasterOperationServiceLogTracer result = new MasterOperationServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region CollectSnapshotServiceLogCreationPolicy
        /// <summary>
        /// This returns CollectSnapshotService's own log interface for a single item's snapshot
        /// collection.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog> CollectSnapshotServiceLogCreationPolicy => new FunctionCreationPolicy<ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog>(GetCollectSnapshotServiceLogTracer);
        #endregion

        #region GetCollectSnapshotServiceLogTracer
        /// <summary>
        /// It reads ItemKey to pick the item tracer, so a null key throws NullReferenceException
        /// here.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog GetCollectSnapshotServiceLogTracer(ItemOperationKey itemOperationKey)
        {
            ITracer tracer = tracerFactory.GetItemMainTracer(itemOperationKey.ItemKey).Decorate(itemOperationKey);
            CollectSnapshotServiceLogTracer result = new CollectSnapshotServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region UploadSnapshotToZeroSessionsServiceLogCreationPolicy
        /// <summary>
        /// This is the item-scoped log for uploading a snapshot to zero sessions, with its own
        /// interface and adapter.
        /// </summary>
        public ICreationPolicy<ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog> UploadSnapshotToZeroSessionsServiceLogCreationPolicy => new FunctionCreationPolicy<ItemOperationKey, Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog>(GetUploadSnapshotToZeroSessionsServiceLog);
        #endregion

        #region GetUploadSnapshotToZeroSessionsServiceLog
        /// <summary>
        /// It builds the item tracer, decorates it with the full item key and wraps it. Each call
        /// returns a new adapter.
        /// </summary>
        private Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog GetUploadSnapshotToZeroSessionsServiceLog(ItemOperationKey itemOperationKey)
        {
            ITracer tracer = tracerFactory.GetItemMainTracer(itemOperationKey.ItemKey).Decorate(itemOperationKey);
            UploadSnapshotToZeroSessionsServiceLogTracer result = new UploadSnapshotToZeroSessionsServiceLogTracer(tracer);
            return result;
        }
        #endregion

        #region UpdateStatusDateTimeLogCreationPolicy
        /// <summary>
        /// This is the first of the UI facade logs. They draw on a named common context tracer
        /// rather than the common main tracer.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.UI.StateInTimeCommand.Writer.IUpdateStatusDateTimeLog> UpdateStatusDateTimeLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.UI.StateInTimeCommand.Writer.IUpdateStatusDateTimeLog>(GetUpdateStatusDateTimeLog);
        #endregion

        #region GetUpdateStatusDateTimeLog
        /// <summary>
        /// It uses the common context tracer named UI, decorated with the key, and wraps it in the
        /// status-time adapter.
        /// </summary>
        private Ellavan.Common.Sit.UI.StateInTimeCommand.Writer.IUpdateStatusDateTimeLog GetUpdateStatusDateTimeLog(CommonOperationKey commonOperationKey)
        {
            // The literal UI is passed to GetCommonContextTracer. All four UI facade methods use
            // this exact spelling, so they resolve the context by the same name.
            ITracer tracer = tracerFactory.GetCommonContextTracer(@"UI").Decorate(commonOperationKey);
            UIFacadeUpdateStatusDateTimeLogTracer result = new UIFacadeUpdateStatusDateTimeLogTracer(tracer);
            return result;
        }
        #endregion

        #region CommandExecutorLogCreationPolicy
        /// <summary>
        /// This produces the command executor log for the UI, keyed by CommonOperationKey.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.UI.StateInTimeCommand.Executor.ICommandExecutorLog> CommandExecutorLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.UI.StateInTimeCommand.Executor.ICommandExecutorLog>(GetCommandExecutorLog);
        #endregion

        #region GetCommandExecutorLog
        /// <summary>
        /// It follows the same path as GetUpdateStatusDateTimeLog; only the adapter class differs.
        /// </summary>
        private Ellavan.Common.Sit.UI.StateInTimeCommand.Executor.ICommandExecutorLog GetCommandExecutorLog(CommonOperationKey commonOperationKey)
        {
            ITracer tracer = tracerFactory.GetCommonContextTracer(@"UI").Decorate(commonOperationKey);
            UIFacadeCommandExecutorLogTracer result = new UIFacadeCommandExecutorLogTracer(tracer);
            return result;
        }
        #endregion

        #region CommandHandlerLogCreationPolicy
        /// <summary>
        /// This produces the command handler log for the UI, again over the UI context tracer.
        /// </summary>
        public ICreationPolicy<CommonOperationKey, Ellavan.Common.Sit.UI.StateInTimeCommand.Handler.ICommandHandlerLog> CommandHandlerLogCreationPolicy => new FunctionCreationPolicy<CommonOperationKey, Ellavan.Common.Sit.UI.StateInTimeCommand.Handler.ICommandHandlerLog>(GetCommandHandlerLog);
        #endregion

        #region GetCommandHandlerLog
        /// <summary>
        /// The UI context tracer is decorated with the key and wrapped in
        /// UIFacadeCommandHandlerLogTracer; each call creates a new adapter.
        /// </summary>
        private Ellavan.Common.Sit.UI.StateInTimeCommand.Handler.ICommandHandlerLog GetCommandHandlerLog(CommonOperationKey commonOperationKey)
        {
            ITracer tracer = tracerFactory.GetCommonContextTracer(@"UI").Decorate(commonOperationKey);
            UIFacadeCommandHandlerLogTracer result = new UIFacadeCommandHandlerLogTracer(tracer);
            return result;
        }
        #endregion

        #region HistoricalSessionUploadRemoveLogCreationPolicy
        /// <summary>
        /// This policy has a single type argument and no key type, so its method takes no
        /// parameters.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.UI.StateInTimeCommand.Executor.IHistoricalSessionUploadRemoveLog> HistoricalSessionUploadRemoveLogCreationPolicy => new FunctionCreationPolicy<Ellavan.Common.Sit.UI.StateInTimeCommand.Executor.IHistoricalSessionUploadRemoveLog>(GetHistoricalSessionUploadRemoveLog);
        #endregion

        #region GetHistoricalSessionUploadRemoveLog
        /// <summary>
        /// Without a key there is nothing to decorate with, so each call wraps the UI context
        /// tracer directly.
        /// </summary>
        private Ellavan.Common.Sit.UI.StateInTimeCommand.Executor.IHistoricalSessionUploadRemoveLog GetHistoricalSessionUploadRemoveLog()
        {
            // Decorate is not called here. This is the only method that passes an undecorated
            // tracer to its adapter.
            UIFacadeHistoricalSessionUploadRemoveLogTracer result = new UIFacadeHistoricalSessionUploadRemoveLogTracer(tracerFactory.GetCommonContextTracer(@"UI"));
            return result;
        }
        #endregion

        #region FileOperationForcerLog
        /// <summary>
        /// The name lacks the CreationPolicy suffix the other properties carry. Like them, it
        /// builds a new policy on every read.
        /// </summary>
        public ICreationPolicy<Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer.ILog> FileOperationForcerLog => new FunctionCreationPolicy<Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer.ILog>(GetFileOperationForcerLog);
        #endregion

        #region GetFileOperationForcerLog
        /// <summary>
        /// It takes no parameters, matching the single-type-argument policy above, so there is no
        /// operation key to pass to Decorate.
        /// </summary>
        private Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer.ILog GetFileOperationForcerLog()
        {
            // Decorate receives a fixed name here instead of the operation's key. The tag stays the
            // same no matter which operation triggers the forcer, and anything that filters the
            // trace by this name depends on the exact spelling.
            FileOperationForcerLogTracer result = new FileOperationForcerLogTracer(tracerFactory.GetCommonMainTracer().Decorate(@"TargetDataResolverManager".ToCommonOperationKey()));
            // Each call returns a new FileOperationForcerLogTracer.
            return result;
        }
        #endregion
    }
}
