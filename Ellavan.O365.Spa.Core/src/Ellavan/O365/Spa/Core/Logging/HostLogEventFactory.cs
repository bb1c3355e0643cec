/*
 * Builds the log events for the host service and for the shared synchronizer, reader,
 * temporary-data and e-mail components, so that one instance can be handed to any of them. Every
 * method passes its arguments unchanged to the HostEventsHelper method of matching name and
 * returns the event that helper builds. The class holds no state, so its methods can be called in
 * any order and from any number of callers. Where a method name also appears on LogEventFactory,
 * this class still draws on HostEventsHelper, so which factory is injected decides which event a
 * caller logs.
 */
namespace Ellavan.O365.Spa.Core.Logging
{
	/// <summary>
	/// Implements five factory interfaces at once; members that appear on more than one of them,
	/// such as GetUnexpectedError or GetOpenReaderError, are satisfied by a single method here.
	/// </summary>
	public class HostLogEventFactory : global::Ellavan.O365.Spa.Core.Logging.IHostLogEventFactory, global::Ellavan.Spa.Common.Core.Logging.IConfigSynchronizerLogEventFactory, global::Ellavan.Spa.Common.Core.Logging.IDataSetReaderLogEventFactory, global::Ellavan.Spa.Common.Core.Logging.IDeleteRepoTempLogEventFactory, global::Ellavan.Spa.Common.Core.Logging.IEmailSenderLogEventFactory
	{
		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetStartServiceEvent()
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetStartServiceEvent();
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetStopServiceEvent()
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetStopServiceEvent();
		}

		/// <summary>
		/// The service-level variant; GetUnexpectedError below maps to a separate helper method, so
		/// callers pick the event by which method they call.
		/// </summary>
		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetServiceUnexpectedError(string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetServiceUnexpectedError(errorMsg);
		}

		/// <summary>
		/// Same name as LogEventFactory.GetUnexpectedError, but the event comes from
		/// HostEventsHelper rather than EventsHelper.
		/// </summary>
		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetUnexpectedError(string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetUnexpectedError(errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetCollectionStartEvent()
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetCollectionStartEvent();
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetCollectionCompleteErrorEvent()
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetCollectionCompleteErrorEvent();
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetCollectionCompleteWarningEvent()
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetCollectionCompleteWarningEvent();
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetCollectionCompleteSuccessEvent()
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetCollectionCompleteSuccessEvent();
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetIncompleteSyncTaskEvent()
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetIncompleteSyncTaskEvent();
		}

		/// <summary>
		/// The add, remove, upgrade and validate errors all take the item name first and the error
		/// text second, in the same order the helper expects.
		/// </summary>
		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetAddItemError(string itemName, string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetAddItemError(itemName, errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetRemoveItemError(string itemName, string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetRemoveItemError(itemName, errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetUpgradeItemError(string itemName, string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetUpgradeItemError(itemName, errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetValidateItemError(string itemName, string errorMsg)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetValidateItemError(itemName, errorMsg);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetDuplicateItemWarning(string itemName)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetDuplicateItemWarning(itemName);
		}

		/// <summary>
		/// The reader errors serve IDataSetReaderLogEventFactory and take only the error text.
		/// </summary>
		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetOpenReaderError(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetOpenReaderError(error);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetLoadRecordError(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetLoadRecordError(error);
		}

		/// <summary>
		/// The interface name lacks the Get prefix, but the call goes to
		/// HostEventsHelper.GetCannotDeleteTemporaryDataEvent.
		/// </summary>
		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo CannotDeleteTemporaryDataEvent(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetCannotDeleteTemporaryDataEvent(error);
		}

		/// <summary>
		/// The recipient is passed first and the error text second, unchanged.
		/// </summary>
		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetSendEmailError(string recepient, string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSendEmailError(recepient, error);
		}

		public global::Ellavan.Spa.Common.Core.Logging.LogEventInfo GetSendEmailUnexpectedError(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSendEmailUnexpectedError(error);
		}
	}
}
