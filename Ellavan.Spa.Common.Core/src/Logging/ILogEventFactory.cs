/*
 * Combines the reader and temporary-data log event factories with events for audit archive and
 * event file deletion, copying event files to a report, repository report generation, cache load
 * and save, position files, an incomplete synchronization task, and unexpected errors. Every
 * method except GetIncompleteSyncTaskEvent takes a message.
 */
namespace Ellavan.Spa.Common.Core.Logging
{
    public interface ILogEventFactory : IDataSetReaderLogEventFactory, IDeleteRepoTempLogEventFactory
    {
        LogEventInfo CannotDeleteAuditArchiveFileEvent(string msg);
        LogEventInfo CannotCopyEventsFileToReportEvent(string fileName, string errorMsg);
        LogEventInfo GetCopyEventsFileToReportUnexpectedError(string errorMsg);
        LogEventInfo CannotDeleteEventFileEvent(string fileName, string errorMsg);
        LogEventInfo GetGenerateRepositoryReportUnexpectedError(string errorMsg);
        LogEventInfo CannotLoadCacheItemsEvent(string collectionName, string errorMsg);
        LogEventInfo CannotSaveCacheItemsEvent(string collectionName, string errorMsg);
        LogEventInfo GetOpenPositionFileError(string errorMsg);
        LogEventInfo GetIncompleteSyncTaskEvent();
        LogEventInfo GetUnexpectedError(string error);
    }
}
