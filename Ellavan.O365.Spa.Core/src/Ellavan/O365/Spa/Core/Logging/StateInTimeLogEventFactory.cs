/*
 * Builds the log events for state-in-time collection and classification, drawing container and
 * item errors and warnings and historical-session failures from HostEventsHelper, and collect and
 * classification events from EventsHelper. The methods are stateless forwarders, except that
 * session times are first turned into a time-zone-qualified string. The only field is a static
 * array shared by every instance.
 */
using global::Ellavan.Spa.Common;
using global::Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.O365.Spa.Core.Logging
{
	public class StateInTimeLogEventFactory : global::Ellavan.O365.Spa.Core.Logging.ISpoStateInTimeLogEventFactory, global::Ellavan.Spa.Common.Core.Logging.IStateInTimeLogEventFactory
	{
		private static int[] specialInsertionStringIds;

		/// <summary>
		/// Returns the shared array itself, not a copy, so a caller that changes an element changes
		/// what every later caller sees.
		/// </summary>
		public int[] GetSpecialInsertionStringIds()
		{
			return specialInsertionStringIds;
		}

		public LogEventInfo GetCommonError(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSitCommonError(error);
		}

		public LogEventInfo GetCommonWarning(string warning)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSitCommonWarning(warning);
		}

		public LogEventInfo GetContainerError(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSitContainerError(error);
		}

		public LogEventInfo GetContainerWarning(string warning)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSitContainerWarning(warning);
		}

		public LogEventInfo GetItemError(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSitItemError(error);
		}

		public LogEventInfo GetItemWarning(string warning)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSitItemWarning(warning);
		}

		/// <summary>
		/// The three collect events come from EventsHelper, unlike the container and item events
		/// above.
		/// </summary>
		public LogEventInfo GetItemCollectError(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetCollectSitError(error);
		}

		public LogEventInfo GetItemCollectFailed(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetCollectSitFailed(error);
		}

		public LogEventInfo GetItemCollectWarning(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.GetCollectSitWarning(error);
		}

		public LogEventInfo GetContainerImportHistoricalSessionError(System.DateTime session, string error)
		{
			// The DateTime is turned into a string with its time zone before the call, so the
			// helper receives text, not a DateTime; the two item session methods below do the
			// same.
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSitContainerImportHistoricalSessionError(DateTimeHelper.GetDateTimeWithTimeZoneString(session), error);
		}

		public LogEventInfo GetItemImportHistoricalSessionError(System.DateTime session, string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSitItemImportHistoricalSessionError(DateTimeHelper.GetDateTimeWithTimeZoneString(session), error);
		}

		public LogEventInfo GetItemImportHistoricalSessionWarning(System.DateTime session, string warning)
		{
			return global::Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetSitItemImportHistoricalSessionWarning(DateTimeHelper.GetDateTimeWithTimeZoneString(session), warning);
		}

		public LogEventInfo GetContainerClassificationError(string error)
		{
			// Container and item classification errors both map to the sensitive-data receive
			// events.
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.ReceiveSensitiveDataCommonError(error);
		}

		/// <summary>
		/// This overload passes the item's value along with the error; the single-argument overload
		/// below reports the error with no item value.
		/// </summary>
		public LogEventInfo GetItemClassificationError(string itemValue, string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.ReceiveSensitiveDataItemError(itemValue, error);
		}

		public LogEventInfo GetItemClassificationError(string error)
		{
			return global::Ellavan.O365.Spa.Core.Logging.EventsHelper.ReceiveSensitiveDataItemError(error);
		}
	}
}
