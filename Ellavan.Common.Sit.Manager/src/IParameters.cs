/*
 * Declares two get-only contracts. The first hands out string paths for the container, item,
 * operation, status and operation-forcer data and for the local and remote storage folders. The
 * second bundles the dependencies the manager's services read: key-typed storages, a bulk manager,
 * refresh providers for collector sessions, creation repositories keyed by item or container,
 * logging, throttling, configuration and UI facades. Callers can only read these members, so the
 * implementing class alone decides how each one is built.
 */
using System.Collections.Generic;

using Ellavan.Common.Sit.CpuThrottling;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.CreationRepository;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Database.Bulk;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.RefreshableProvider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.CollectorSessions;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using static Ellavan.Common.Sit.OperationService.MasterOperationService;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Manager.Data;
using Ellavan.Common.Sit.OperationService.Messaging.Handler;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.Configuration;
using ILog = Ellavan.Common.Sit.Manager.Log.ILog;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.Sit.UI;
using Ellavan.Common.Sit.IO;

namespace Ellavan.Common.Sit.Manager
{
    /// <summary>
    /// Of the eight paths, five are for data (container, item, operation, status, operation forcer)
    /// and three are storage folders: local collect, local session and remote session.
    /// </summary>
    public interface IPathProvider
    {
        string GetContainerDataPath();
        string GetItemDataPath();
        string GetOperationDataPath();
        string GetStatusDataPath();
        string GetOperationForcerDataPath();
        string GetLocalCollectStorageFolderPath();
        string GetLocalSessionStorageFolderPath();
        string GetRemoteSessionStorageFolderPath();
    }

    public interface IParameters
    {
        /// <summary>
        /// Orders operation keys through the standard IComparer contract: a negative, zero or
        /// positive result means before, equal or after.
        /// </summary>
        IComparer<OperationKey> OperationsOrderComparer { get; }

        /// <summary>
        /// Attempts are stored per operation key, next to the status levels stored under the same
        /// key type further down.
        /// </summary>
        IStorage<OperationKey, Ellavan.Common.Sit.OperationService.Attempts.Attempt> OperationsAttemptStorage { get; }
        IOperationServiceMessageHandler OperationServiceMessageHandler { get; }

        /// <summary>
        /// Given an operation key and a container state, answers whether that operation counts as
        /// active for a container in that state.
        /// </summary>
        System.Func<Ellavan.Common.Sit.OperationService.Keys.OperationKey, Ellavan.Common.Sit.ContainerState, bool> IsContainerOperationActiveDelegate
        {
            get;
        }

        /// <summary>
        /// Read-only view mapping each root operation key to its extended service configuration;
        /// entries cannot be added or removed through it.
        /// </summary>
        IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> RootInitialServicesMap { get; }

        IPathProvider PathProvider { get; }

        IFileOperators FileOperators { get; }

        /// <summary>
        /// This is the manager's log bundle from the Log namespace, picked by the ILog alias above
        /// rather than any other ILog type.
        /// </summary>
        ILog Log { get; }

        ImpersonationCache ImpersonationCache { get; }

        ICpuThrottlingService CpuThrottlingService { get; }

        IConfigurationProvider ConfigurationProvider { get; }

        IStorage<ItemKey, ItemData> ItemDataStorage { get; }
        IBulkManager<BulkInitContext> BulkManager { get; }
        IStorage<ContainerKey, ContainerData> ContainerDataStorage { get; }

        IStorage<OperationKey, StatusLevel> OperationsStatusLevelStorage { get; }

        ZeroSessionSnapshotsSynchronizer ZeroSessionSnapshotSynchronizer { get; }

        /// <summary>
        /// The remote provider refreshes the plain collector sessions type, while the local one
        /// below refreshes the extended type.
        /// </summary>
        IRefreshProvider<ICollectorSessions> RemoteStorageCollectorSessionsProvider { get; }

        IRefreshProvider<ICollectorSessionsExtended> LocalStorageCollectorSessionsProvider { get; }

        IUIFacade CommonUIFacade { get; }

        /// <summary>
        /// Each creation repository below is keyed by item or container key and yields the per-item
        /// collector or the per-container UI or database facade.
        /// </summary>
        ICreationRepository<ItemKey, IItemSnapshotCollector> ItemSnapshotCollectorCreationRepository { get; }

        ICreationRepository<ContainerKey, IContainerUIFacade> ContainerUIFacadeCreationRepository { get; }

        ICreationRepository<ContainerKey, IContainerDatabaseFacade> ContainerDatabaseFacadeRepository { get; }
    }
}
