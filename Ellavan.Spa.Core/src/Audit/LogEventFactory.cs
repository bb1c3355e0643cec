// Written from its users (the file event cache of CacheDataManager, 141's FileEventCacheManager and
// PersistentCollectionHelper, which take an ILogEventFactory): the health-log events of the instance's
// data files. The product's event ids and texts of the on-premises auditor are not in the tree; each
// event carries its arguments as parameters, at error level (the trim/incomplete-sync one at warning),
// with no id.
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Logging
{
    public class LogEventFactory : ILogEventFactory
    {
        public LogEventInfo CannotDeleteAuditArchiveFileEvent(string msg) => Error(msg);
        public LogEventInfo CannotCopyEventsFileToReportEvent(string fileName, string errorMsg) => Error(fileName, errorMsg);
        public LogEventInfo GetCopyEventsFileToReportUnexpectedError(string errorMsg) => Error(errorMsg);
        public LogEventInfo CannotDeleteEventFileEvent(string fileName, string errorMsg) => Error(fileName, errorMsg);
        public LogEventInfo GetGenerateRepositoryReportUnexpectedError(string errorMsg) => Error(errorMsg);
        public LogEventInfo CannotLoadCacheItemsEvent(string collectionName, string errorMsg) => Error(collectionName, errorMsg);
        public LogEventInfo CannotSaveCacheItemsEvent(string collectionName, string errorMsg) => Error(collectionName, errorMsg);
        public LogEventInfo GetOpenPositionFileError(string errorMsg) => Error(errorMsg);
        public LogEventInfo GetIncompleteSyncTaskEvent() => new LogEventInfo() { Level = LogEventLevel.Warn };
        public LogEventInfo GetUnexpectedError(string error) => Error(error);
        public LogEventInfo GetOpenReaderError(string error) => Error(error);
        public LogEventInfo GetLoadRecordError(string error) => Error(error);
        public LogEventInfo CannotDeleteTemporaryDataEvent(string error) => Error(error);

        private static LogEventInfo Error(params string[] parameters)
        {
            return new LogEventInfo(parameters) { Level = LogEventLevel.Error };
        }
    }
}
