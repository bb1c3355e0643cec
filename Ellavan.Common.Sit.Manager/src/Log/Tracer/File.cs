// The tracer message formats that the Manager's log tracers read as File.Log.Tracer.Manager.<Tracer>.<Name>.
// Their resource file is not in the tree; the names are plain in the code, so the texts are written
// here from their callers (the placeholders follow each call's arguments). The UI tracers imported
// a namespace Ellavan.Common.Sit.Resources that no part declares; these strings are what they read.
namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
    internal static class File
    {
        internal static class Log
        {
            internal static class Tracer
            {
                internal static class Manager
                {
                    internal static class RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogTracer
                    {
                        internal const string RemoveDeletedItemSnapshotFailed = "Removing the snapshot {0} of a deleted item from the zero session has failed.{1}{2}";
                    }

                    internal static class RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogTracer
                    {
                        internal const string RemoveDuplicatedSnapshotFailed = "Removing the duplicated snapshot {0} from the zero session has failed.{1}{2}";
                    }

                    internal static class RemoveExpiredHistoricalSessionsServiceLogTracer
                    {
                        internal const string RemoveExpiredHistoricalSessionFailed = "Removing the expired historical session {0} has failed.{1}{2}";
                        internal const string RemoveExpiredHistoricalSessionSucceeded = "The expired historical session {0} has been removed.";
                        internal const string TraceCalculationOfExpiredHistoricalSession = "Historical session {0}: expired = {1}. ";
                        internal const string TraceCalculationOfExpiredHistoricalSessionDetails = "Days expired: {0}, retention in days: {1}.";
                    }

                    internal static class RemoveExpiredSnapshotsFromZeroSessionServiceLogTracer
                    {
                        internal const string RemoveExpiredZeroSessionSnapshotFailed = "Removing the expired snapshot {0} from the zero session has failed.{1}{2}";
                    }

                    internal static class RootMasterOperationServiceLogTracer
                    {
                        internal const string UpdateOwnConfigurationFailed = "Updating the root service's own configuration has failed.{0}{1}";
                    }

                    internal static class SynchronizeUIStateOperationServiceLogTracer
                    {
                        internal const string CheckRemoteStorageSessionFailed = "Checking the remote storage session of {0} has failed.{1}{2}";
                    }

                    internal static class UIFacadeCommandHandlerLogTracer
                    {
                        internal const string UIStateInTimeCommandExecutingStarted = "Executing the UI state-in-time command {0} ({1}) has started.";
                        internal const string UIStateInTimeCommandExecutingSucceded = "The UI state-in-time command {0} ({1}) has been executed.";
                        internal const string UIStateInTimeCommandExecutingFailed = "Executing a UI state-in-time command has failed.";
                        internal const string UIStateInTimeCommandExecutingCanceled = "Executing the UI state-in-time command {0} ({1}) has been cancelled.";
                        internal const string UIStateInTimeCommandHandlingStarted = "Handling of UI state-in-time commands has started.";
                        internal const string UIStateInTimeCommandHandlingSucceded = "The UI state-in-time command {0} ({1}) has been handled.";
                        internal const string UIStateInTimeCommandHandlingFailed = "Handling of UI state-in-time commands has failed.{0}{1}";
                        internal const string UIStateInTimeCommandHandlingCanceled = "Handling of UI state-in-time commands has been cancelled.";
                    }

                    internal static class UIFacadeHistoricalSessionUploadRemoveLogTracer
                    {
                        internal const string UploadingHistoricalSessionStarted = "Uploading the historical session {0} of {1} has started.";
                        internal const string UploadingHistoricalSessionSucceded = "The historical session {0} of {1} has been uploaded.";
                        internal const string UploadingHistoricalSessionFailed = "Uploading the historical session {0} of {1} has failed.{2}{3}";
                        internal const string UploadingItemHistoricalSessionWarning = "Uploading the historical session {0} of the item {1} has finished with a warning.{2}{3}";
                        internal const string UploadingItemHistoricalSessionFailed = "Uploading the historical session {0} of the item {1} has failed.{2}{3}";
                        internal const string RemovingHistoricalSessionStarted = "Removing the historical session {0} of {1} has started.";
                        internal const string RemovingHistoricalSessionSucceded = "The historical session {0} of {1} has been removed.";
                        internal const string RemoveHistoricalSessionFailed = "Removing the historical session {0} of {1} has failed.{2}{3}";
                    }

                    internal static class UIFacadeUpdateStatusDateTimeLogTracer
                    {
                        internal const string UpdatingStatusDateTimeStarted = "Updating the status date and time has started.";
                        internal const string UpdatingStatusDateTimeSucceded = "The status date and time have been updated.";
                        internal const string UpdatingStatusDateTimeFailed = "Updating the status date and time has failed.{0}{1}";
                        internal const string UpdatingStatusDateTimeCanceled = "Updating the status date and time has been cancelled.";
                    }

                    internal static class UploadHistoricalSessionOnRemoteStorageServiceLogTracer
                    {
                        internal const string UploadHistoricalSessionOnRemoteStorageFailed = "Uploading the historical session {0} to the remote storage has failed.{1}{2}";
                    }

                    internal static class UploadSnapshotToZeroSessionsServiceLogTracer
                    {
                        internal const string UploadSnapshotToZeroSessionFailed = "Uploading the snapshot of {0} to the zero session has failed.{1}{2}";
                    }

                    internal static class UploadZeroSessionToDatabaseServiceLogTracer
                    {
                        internal const string ItemUploadFailed = "Uploading the zero session snapshot of the item {0} to the database has failed.{1}{2}";
                        internal const string ItemUploadWarning = "Uploading the zero session snapshot of the item {0} to the database has finished with a warning.{1}{2}";
                        internal const string CheckSnapshotFailed = "Checking the zero session snapshot {0} has failed.{1}{2}";
                    }
                }
            }
        }
    }
}
