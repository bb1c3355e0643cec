/*
 * Classifies exceptions as communication failures and logs the matching event through the shared
 * logging library, falling back to a generic unexpected-error event. LogUnexpectedError relies on
 * LogCommunicationError, which tries the core-service check before the network check, so at most
 * one event is written per call. LogAll appends one sample of many EventsHelper event kinds to a
 * writer.
 */
using System;
using System.Net;
using global::Ellavan.Spa.Common.Core;
using global::Ellavan.Spa.Common.Core.Logging;
using global::Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.Logging
{
	/// <summary>
	/// Inside this namespace the name LogUtils resolves to this class, so calls to the common
	/// library's LogEvent are written with its full name.
	/// </summary>
	public static class LogUtils
	{
		/// <summary>
		/// A WebException with status ProtocolError means the server answered with an error status,
		/// so it is not treated as a communication failure; any other non-Success status, such as a
		/// timeout or a failed name lookup, is. A null argument or any other exception type yields
		/// false.
		/// </summary>
		public static bool IsCommunicationError(Exception ex)
		{
			WebException webException = ex as WebException;
			if (webException != null)
			{
				if (webException.Status != WebExceptionStatus.ProtocolError)
				{
					return webException.Status != WebExceptionStatus.Success;
				}
			}
			return false;
		}

		public static void LogUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
		{
			if (ex == null)
			{
				throw new ArgumentNullException(ResourceStrings.GetString(977374348));
			}
			// When a communication event was already written, the generic event is skipped.
			if (!LogCommunicationError(logWriter, ex))
			{
				global::Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(logWriter, EventsHelper.GetUnexpectedError(ex.Message));
			}
		}

		public static bool LogCommunicationError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
		{
			if (ex == null)
			{
				throw new ArgumentNullException(ResourceStrings.GetString(977374361));
			}
			// The core-service check comes first; when it matches, the method returns right away,
			// so the network check cannot add a second event.
			bool communicationFailed = CoreUtils.IsCoreServiceUnavailableError(ex);
			if (communicationFailed)
			{
				global::Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(logWriter, EventsHelper.GetConfigurationServiceCommunicationError(ex.Message));
				return communicationFailed;
			}
			// IsCommunicationError only reads the exception, so both calls give the same result
			// and the return value matches whether the event below was written.
			communicationFailed = IsCommunicationError(ex);
			if (IsCommunicationError(ex))
			{
				global::Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(logWriter, EventsHelper.GetCommunicationError(ex.Message));
			}
			return communicationFailed;
		}

		/// <summary>
		/// Appends each sample event straight to the writer, bypassing the common LogEvent wrapper,
		/// using resource strings as message, file, generic-error and collection text.
		/// </summary>
		public static void LogAll(IDataSetWriter<LogEventInfo> logWriter)
		{
			if (logWriter == null)
			{
				throw new ArgumentNullException(ResourceStrings.GetString(977374374));
			}
			string message = ResourceStrings.GetString(977374387);
			string fileName = ResourceStrings.GetString(977374402);
			string genericError = ResourceStrings.GetString(977374417);
			string collectionName = ResourceStrings.GetString(977374439);
			logWriter.AppendRecord(EventsHelper.GetCommunicationError(message));
			logWriter.AppendRecord(EventsHelper.GetUnexpectedError(message));
			logWriter.AppendRecord(EventsHelper.GetConfigurationServiceCommunicationError(message));
			logWriter.AppendRecord(EventsHelper.CannotStoreEventsToAuditArchiveEvent(message));
			logWriter.AppendRecord(EventsHelper.GetIncompleteSyncTaskEvent());
			logWriter.AppendRecord(EventsHelper.CannotCopyEventsFileToReportEvent(fileName, message));
			logWriter.AppendRecord(EventsHelper.GetCopyEventsFileToReportUnexpectedError(message));
			logWriter.AppendRecord(EventsHelper.CannotDeleteEventFileEvent(fileName, message));
			logWriter.AppendRecord(EventsHelper.CannotDeleteTemporaryDataEvent(message));
			logWriter.AppendRecord(EventsHelper.GetGenerateRepositoryReportUnexpectedError(message));
			logWriter.AppendRecord(EventsHelper.GetOpenReaderError(message));
			logWriter.AppendRecord(EventsHelper.GetLoadRecordError(message));
			logWriter.AppendRecord(EventsHelper.CannotDeleteAuditArchiveFileEvent(message));
			logWriter.AppendRecord(EventsHelper.GetOpenPositionFileError(message));
			logWriter.AppendRecord(EventsHelper.CannotLoadCacheItemsEvent(collectionName, message));
			logWriter.AppendRecord(EventsHelper.CannotSaveCacheItemsEvent(collectionName, message));
			logWriter.AppendRecord(EventsHelper.GetGenericErrorEvent(genericError));
			logWriter.AppendRecord(EventsHelper.GetInvalidSubscriptionConfigurationEvent());
			logWriter.AppendRecord(EventsHelper.CannotSetSubscription());
			// MinValue and MaxValue stand in for the widest possible content range the event can
			// report.
			logWriter.AppendRecord(EventsHelper.CannotGetSubscriptionContentEvents(DateTime.MinValue, DateTime.MaxValue));
			logWriter.AppendRecord(EventsHelper.GetCollectAuditRecordsUnexpectedError(message));
		}
	}
}
