/*
 * Gathers one creation policy per manager operation service, each producing that service's log
 * object for a given operation key. The policies are typed by key kind: item keys for per-item
 * services, container keys for per-container services, and common keys for shared ones, plus two
 * policies that take only a log type. Most services share the general operation-service log, while
 * services with extra events get their own log interface through the aliases above. IParameters
 * exposes this bundle as its Log member.
 */
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;
using IMasterOperationServiceLog = Ellavan.Common.Sit.OperationService.MasterOperationService.ILog;
using IOperationServiceLog = Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog;
using IFileOperationForcerLog = Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer.ILog;
using IRemoveExpiredSnapshotsFromZeroSessionServiceLog = Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService.ILog;
using IRemoveDeletedItemsServiceLog = Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService.ILog;
using IRemoveDublicatedSnapshotsFromZeroSessionServiceLog = Ellavan.Common.Sit.Manager.OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService.ILog;
using IInitiateCollectionServiceLog = Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog;
using ICollectSnapshotServiceLog = Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog;
using IUploadSnapshotToZeroSessionsServiceLog = Ellavan.Common.Sit.Manager.OperationService.Item.UploadSnapshotToZeroSessionsService.ILog;
using IRemoveExpiredHistoricalSessionsServiceLog = Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService.ILog;
using IUploadZeroSessionToDatabaseServiceLog = Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog;
using IUploadHistoricalSessionOnRemoteStorageServiceLog = Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService.ILog;
using ISynchronizeUIStateOperationServiceLog = Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService.ILog;
using ICleanUnavailableContainersServiceLog = Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog;
using Ellavan.Common.Sit.Manager.Log;

namespace Ellavan.Common.Sit.Manager.Log
{
    /// <summary>
    /// Get-only, so callers can only obtain policies; the implementation decides how each log is
    /// created.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Three master operation service logs, one for each key kind: item, container and root
        /// common.
        /// </summary>
        ICreationPolicy<ItemOperationKey, IMasterOperationServiceLog> ItemMasterOperationServiceLogCreationPolicy { get; }
        ICreationPolicy<ContainerOperationKey, IMasterOperationServiceLog> ContainerMasterOperationServiceLogCreationPolicy { get; }
        ICreationPolicy<CommonOperationKey, IMasterOperationServiceLog> RootCommonMasterOperationServiceLogCreationPolicy { get; }

        // Common services
        ICreationPolicy<CommonOperationKey, IOperationServiceLog> RefreshConfigurationServiceLogCreationPolicy { get; }

        ICreationPolicy<CommonOperationKey, IOperationServiceLog> RefreshLocalSessionsProviderServiceLogCreationPolicy { get; }

        ICreationPolicy<CommonOperationKey, IOperationServiceLog> RefreshRemoteSessionsProviderServiceLogCreationPolicy { get; }

        ICreationPolicy<CommonOperationKey, IOperationServiceLog> RefreshCpuThrottlerSettingsServiceLogCreationPolicy { get; }

        ICreationPolicy<CommonOperationKey, IOperationServiceLog> CleanImpersonationCacheServiceLogCreationPolicy { get; }

        ICreationPolicy<CommonOperationKey, IOperationServiceLog> UpdateUIStateServiceLogCreationPolicy { get; }
        /// <summary>
        /// Unlike its neighbours, this common service has a log type of its own.
        /// </summary>
        ICreationPolicy<CommonOperationKey, ICleanUnavailableContainersServiceLog> CleanUnavailableContainersServiceLogCreationPolicy { get; }

        // Container Services
        ICreationPolicy<ContainerOperationKey, IOperationServiceLog> OptimizeDatabaseLogCreationPolicy { get; }

        ICreationPolicy<ContainerOperationKey, IInitiateCollectionServiceLog> InitiateCollectionServiceLogCreationPolicy { get; }

        ICreationPolicy<ContainerOperationKey, IOperationServiceLog> InitiateCollectionForFailedItemsServiceLogCreationPolicy { get; }

        ICreationPolicy<ContainerOperationKey, IOperationServiceLog> CheckDatabaseAvailabilityServiceLogCreationPolicy { get; }

        ICreationPolicy<ContainerOperationKey, ISynchronizeUIStateOperationServiceLog> SynchronizeUIStateOperationServiceLogCreationPolicy { get; }

        ICreationPolicy<ContainerOperationKey, IUploadZeroSessionToDatabaseServiceLog> UploadZeroSessionToDatabaseServiceLogCreationPolicy { get; }

        /// <summary>
        /// Local and remote expiry removal share one log type but have separate policies, so their
        /// logs can be created and told apart independently.
        /// </summary>
        ICreationPolicy<ContainerOperationKey, IRemoveExpiredHistoricalSessionsServiceLog> RemoveExpiredLocalHistoricalSessionsServiceLogCreationPolicy { get; }

        ICreationPolicy<ContainerOperationKey, IRemoveExpiredHistoricalSessionsServiceLog> RemoveExpiredRemoteHistoricalSessionsServiceLogCreationPolicy { get; }

        ICreationPolicy<ContainerOperationKey, IRemoveExpiredSnapshotsFromZeroSessionServiceLog> RemoveExpiredSnapshotsFromZeroSessionServiceLogCreationPolicy { get; }

        /// <summary>
        /// The log type here is written out by its namespace path instead of through an alias.
        /// </summary>
        ICreationPolicy<ContainerOperationKey, Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog> CreateHistoricalSessionOnLocalStorageServiceLogCreationPolicy { get; }

        ICreationPolicy<ContainerOperationKey, IUploadHistoricalSessionOnRemoteStorageServiceLog> UploadHistoricalSessionOnRemoteStorageServiceLogCreationPolicy { get; }

        /// <summary>
        /// Two of the three zero-session cleanup services; the expired-snapshot one is above, and
        /// each has its own log interface.
        /// </summary>
        ICreationPolicy<ContainerOperationKey, IRemoveDeletedItemsServiceLog> RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogCreationPolicy { get; }
        ICreationPolicy<ContainerOperationKey, IRemoveDublicatedSnapshotsFromZeroSessionServiceLog> RemoveDublicatedSnapshotsFromZeroSessionOperationServiceCreationPolicy { get; }
        // Item Services

        ICreationPolicy<ItemOperationKey, IOperationServiceLog> ForceInitialCollectIfRequiredServiceLogCreationPolicy { get; }

        ICreationPolicy<ItemOperationKey, IOperationServiceLog> CleanSnapshotCollectorServiceLogCreationPolicy { get; }

        /// <summary>
        /// Of the item services, only collecting and uploading snapshots use dedicated log types;
        /// the other two use the general one.
        /// </summary>
        ICreationPolicy<ItemOperationKey, ICollectSnapshotServiceLog> CollectSnapshotServiceLogCreationPolicy { get; }

        ICreationPolicy<ItemOperationKey, IUploadSnapshotToZeroSessionsServiceLog> UploadSnapshotToZeroSessionsServiceLogCreationPolicy { get; }

        /// <summary>
        /// Three UI-command logs keyed by common operation keys, alongside the three names under
        /// Operations.Common.UI.
        /// </summary>
        ICreationPolicy<CommonOperationKey, IUpdateStatusDateTimeLog> UpdateStatusDateTimeLogCreationPolicy { get; }
        ICreationPolicy<CommonOperationKey, ICommandExecutorLog> CommandExecutorLogCreationPolicy { get; }
        ICreationPolicy<CommonOperationKey, ICommandHandlerLog> CommandHandlerLogCreationPolicy { get; }
        /// <summary>
        /// These last two are declared with only a log type argument, unlike every keyed policy
        /// above.
        /// </summary>
        ICreationPolicy<IHistoricalSessionUploadRemoveLog> HistoricalSessionUploadRemoveLogCreationPolicy { get; }
        ICreationPolicy<IFileOperationForcerLog> FileOperationForcerLog { get; }
    }


}
