/*
 * Defines the string names of the manager's operations, grouped by scope into item, container and
 * common classes, with nested groups for zero-session cleanup and UI commands. Each value is
 * spelled exactly like its constant, and no two values in these classes are equal, so a name
 * identifies one operation. Being const, the strings are copied into any compiled caller, and
 * changing a value takes effect there only after that caller is rebuilt.
 */
namespace Ellavan.Common.Sit.Manager
{
    public static class Operations
    {
        #region ItemCommonResources
        /// <summary>
        /// Names of the operations that run once per item.
        /// </summary>
        public static class Item
        {
            /// <summary>
            /// Each group starts with a ServicesSynchronize name for its scope: item here, then
            /// container and common below.
            /// </summary>
            public const string ItemServicesSynchronize = "ItemServicesSynchronize";
            public const string CollectSnapshot = "CollectSnapshot";
            public const string ForceInitialCollectIfRequired = "ForceInitialCollectIfRequired";
            public const string CleanSnapshotCollector = "CleanSnapshotCollector";
            public const string UploadSnapshotToZeroSession = "UploadSnapshotToZeroSession";
        }
        #endregion

        #region ContainerCommonResources
        /// <summary>
        /// Names of the operations that run per container.
        /// </summary>
        public static class Container
        {
            public const string ContainerServicesSynchronize = "ContainerServicesSynchronize";
            public const string InitiateCollection = "InitiateCollection";
            public const string InitiateCollectionForFailedItems = "InitiateCollectionForFailedItems";
            public const string CheckDatabaseAvailability = "CheckDatabaseAvailability";
            public const string UploadZeroSessionToDatabase = "UploadZeroSessionToDatabase";
            public const string CreateHistoricalSessionOnLocalStorage = "CreateHistoricalSessionOnLocalStorage";
            public const string UploadHistoricalSessionOnRemoteStorage = "UploadHistoricalSessionOnRemoteStorage";
            public const string OptimizeDatabase = "OptimizeDatabase";
            public const string SynchronizeUIState = "SynchronizeUIState";
            /// <summary>
            /// Local and remote expiry removal are separate operations, in step with the two
            /// separate log policies for them.
            /// </summary>
            public const string RemoveExpiredHistoricalSessionsOnLocalStorage = "RemoveExpiredHistoricalSessionsOnLocalStorage";
            public const string RemoveExpiredHistoricalSessionsOnRemoteStorage = "RemoveExpiredHistoricalSessionsOnRemoteStorage";

            /// <summary>
            /// Nesting only changes the C# access path, as in
            /// Operations.Container.ClearZeroSession.X; the string value carries no prefix.
            /// </summary>
            public static class ClearZeroSession
            {
                public const string RemoveDublicatedSnapshotsFromZeroSession = "RemoveDublicatedSnapshotsFromZeroSession";
                public const string RemoveExpiredSnapshotsFromZeroSession = "RemoveExpiredSnapshotsFromZeroSession";
                public const string RemoveDeletedItemsSnapshotsFromZeroSession = "RemoveDeletedItemsSnapshotsFromZeroSession";
            }
        }
        #endregion

        /// <summary>
        /// Names of the operations shared by the whole manager instead of tied to one item or
        /// container.
        /// </summary>
        public static class Common
        {
            public const string CommonServicesSynchronize = "CommonServicesSynchronize";
            public const string RefreshConfiguration = "RefreshConfiguration";
            public const string RefreshLocalSessionsProvider = "RefreshLocalSessionsProvider";
            public const string RefreshRemoteSessionsProvider = "RefreshRemoteSessionsProvider";
            public const string RefreshCpuThrottlerSettings = "RefreshCpuThrottlerSettings";
            public const string CleanImpersonationCache = "CleanImpersonationCache";
            public const string UpdateUIState = "UpdateUIState";
            public const string CleanUnavailableContainers = "CleanUnavailableContainers";


            /// <summary>
            /// As with ClearZeroSession, these values are plain names with no UI prefix.
            /// </summary>
            public static class UI
            {
                public const string UpdateStatusDateTime = "UpdateStatusDateTime";
                public const string HandleUISitCommand = "HandleUISitCommand";
                public const string ExecuteUISitCommand = "ExecuteUISitCommand";
            }
        }
    }
}
