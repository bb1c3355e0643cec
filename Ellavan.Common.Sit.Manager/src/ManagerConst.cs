namespace Ellavan.Common.Sit.Manager
{
    /// <summary>
    /// The operation and tracer context names that the manager's factory reads under these names.
    /// The operation names are the ones Operations holds (the same operation under a second name);
    /// the three "Synchronize" names are the common, container and item master services.
    /// </summary>
    public static class ManagerConst
    {
        public const string WorkflowContext = "Workflow";
        public const string ManagerFacadeContext = "ManagerFacade";
        public const string SettingsContext = "Settings";

        public const string SynchronizeOperationName = Operations.Common.CommonServicesSynchronize;
        public const string RefreshConfigurationOperationName = Operations.Common.RefreshConfiguration;
        public const string RefreshLocalSessionsProviderOperationName = Operations.Common.RefreshLocalSessionsProvider;
        public const string RefreshRemoteSessionsProviderOperationName = Operations.Common.RefreshRemoteSessionsProvider;
        public const string CleanImpersonationCacheOperationName = Operations.Common.CleanImpersonationCache;
        public const string UpdateUIStateCommon = Operations.Common.UpdateUIState;
        public const string CleanUnavailableContainersOperationName = Operations.Common.CleanUnavailableContainers;
        public const string UpdateUIStateInitial = Operations.Common.UI.UpdateStatusDateTime;
        public const string HandleUISitCommandOperationName = Operations.Common.UI.HandleUISitCommand;
        public const string ExecuteUISitCommandOperationName = Operations.Common.UI.ExecuteUISitCommand;

        public const string SynchronizeUIStateOperationName = Operations.Container.ContainerServicesSynchronize;
        public const string InitiateCollectionOperationName = Operations.Container.InitiateCollection;
        public const string InitiateCollectionForFailedItemsOperationName = Operations.Container.InitiateCollectionForFailedItems;
        public const string CheckDatabaseAvailabilityOperationName = Operations.Container.CheckDatabaseAvailability;
        public const string UploadZeroSessionToDatabaseOperationName = Operations.Container.UploadZeroSessionToDatabase;
        public const string CreateHistoricalSessionOperationName = Operations.Container.CreateHistoricalSessionOnLocalStorage;
        public const string UploadHistoricalSessionOnRemoteStorageOperationName = Operations.Container.UploadHistoricalSessionOnRemoteStorage;
        public const string OptimizeDatabaseOperationName = Operations.Container.OptimizeDatabase;
        public const string SynchronizeUIStateCollectorOperationName = Operations.Container.SynchronizeUIState;
        public const string RemoveExpiredHistoricalSessionsOperationName = Operations.Container.RemoveExpiredHistoricalSessionsOnLocalStorage;
        public const string RemoveExpiredHistoricalSessionsRetryOperationName = Operations.Container.RemoveExpiredHistoricalSessionsOnRemoteStorage;
        public const string CleanZeroSessionOperationName = Operations.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSession;
        public const string CleanSnapshotUploadedStateOperationName = Operations.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSession;
        public const string CleanSnapshotUploadedStateFolderResolverOperationName = Operations.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSession;

        public const string SynchronizeZeroSessionSnapshotSynchronizerOperationName = Operations.Item.ItemServicesSynchronize;
        public const string CollectSnapshotOperationName = Operations.Item.CollectSnapshot;
        public const string ForceInitialCollectOperationName = Operations.Item.ForceInitialCollectIfRequired;
        public const string CleanSnapshotCollectorOperationName = Operations.Item.CleanSnapshotCollector;
        public const string UploadSnapshotToZeroSessionOperationName = Operations.Item.UploadSnapshotToZeroSession;
    }

    /// <summary>
    /// The collection operations, under the names the collection services read them by.
    /// </summary>
    public static class OperationNames
    {
        public const string ContainerCollect = Operations.Container.InitiateCollection;
        public const string ItemCollect = Operations.Item.CollectSnapshot;
    }
}
