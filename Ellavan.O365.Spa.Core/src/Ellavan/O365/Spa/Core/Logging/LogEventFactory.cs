namespace Ellavan.O365.Spa.Core.Logging
{
	/// <summary>
	/// Audit-side counterpart of HostLogEventFactory; each member forwards to EventsHelper rather
	/// than HostEventsHelper.
	/// </summary>
	public class LogEventFactory : global::Ellavan.Spa.Common.Core.Logging.ILogEventFactory, global::Ellavan.Spa.Common.Core.Logging.IDataSetReaderLogEventFactory, global::Ellavan.Spa.Common.Core.Logging.IDeleteRepoTempLogEventFactory
	{
		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo CannotDeleteAuditArchiveFileEvent(string msg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.CannotDeleteAuditArchiveFileEvent(msg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo CannotCopyEventsFileToReportEvent(string fileName, string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.CannotCopyEventsFileToReportEvent(fileName, errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetCopyEventsFileToReportUnexpectedError(string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetCopyEventsFileToReportUnexpectedError(errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo CannotDeleteEventFileEvent(string fileName, string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.CannotDeleteEventFileEvent(fileName, errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetGenerateRepositoryReportUnexpectedError(string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetGenerateRepositoryReportUnexpectedError(errorMsg);
		}

		/// <summary>
		/// The collection name is passed so the entry shows which cache failed to load or save.
		/// </summary>
		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo CannotLoadCacheItemsEvent(string collectionName, string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.CannotLoadCacheItemsEvent(collectionName, errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo CannotSaveCacheItemsEvent(string collectionName, string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.CannotSaveCacheItemsEvent(collectionName, errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetOpenPositionFileError(string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetOpenPositionFileError(errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetIncompleteSyncTaskEvent()
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetIncompleteSyncTaskEvent();
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetUnexpectedError(string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetUnexpectedError(errorMsg);
		}

		/// <summary>
		/// Takes an item id, not error text; the entry is a warning about that item.
		/// </summary>
		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetUseCustomEndPointsTemplateWarning(string itemId)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetUseCustomEndPointsTemplateWarning(itemId);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetOpenReaderError(string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetOpenReaderError(errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetLoadRecordError(string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetLoadRecordError(errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo CannotDeleteTemporaryDataEvent(string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.CannotDeleteTemporaryDataEvent(errorMsg);
		}
	}
}
