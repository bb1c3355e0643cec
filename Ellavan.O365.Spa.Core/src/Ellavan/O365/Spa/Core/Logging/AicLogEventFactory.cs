/*
 * Supplies AIC log events for the IStateInTimeLogEventFactory contract by passing each request to
 * a static helper. Common, container and item errors and warnings come from HostEventsHelper's Aic
 * methods, and collect-stage events come from EventsHelper. The three historical-import methods
 * first turn the session time into a string with its time zone. They then pass that string with
 * the message to HostEventsHelper's Sit methods. The class keeps no state beyond one shared array
 * of insertion string ids.
 */
using Ellavan.Spa.Common.Core.Logging;
using System;

namespace Ellavan.O365.Spa.Core.Logging
{
    public class AicLogEventFactory : IStateInTimeLogEventFactory
    {
        /// <summary>
        /// Built once from the AppRootFolder and ApplicationMode keys; GetSpecialInsertionStringIds
        /// returns this same array on every call, so a change made by any caller is seen by all.
        /// </summary>
        private static readonly int[] m_specialInsertionStringIds = new[]{(int)StringKey.AppRootFolder, (int)StringKey.ApplicationMode};

        public int[] GetSpecialInsertionStringIds()
        {
            return m_specialInsertionStringIds;
        }

        public LogEventInfo GetCommonError(string error)
        {
            return HostEventsHelper.GetAicCommonError(error);
        }

        public LogEventInfo GetCommonWarning(string warning)
        {
            return HostEventsHelper.GetAicCommonWarning(warning);
        }

        public LogEventInfo GetContainerError(string error)
        {
            return HostEventsHelper.GetAicContainerError(error);
        }

        public LogEventInfo GetContainerWarning(string warning)
        {
            return HostEventsHelper.GetAicContainerWarning(warning);
        }

        public LogEventInfo GetItemError(string error)
        {
            return HostEventsHelper.GetAicItemError(error);
        }

        public LogEventInfo GetItemWarning(string warning)
        {
            return HostEventsHelper.GetAicItemWarning(warning);
        }

        public LogEventInfo GetItemCollectError(string error)
        {
            return EventsHelper.GetCollectAicError(error);
        }

        public LogEventInfo GetItemCollectFailed(string error)
        {
            return EventsHelper.GetCollectAicFailed(error);
        }

        public LogEventInfo GetItemCollectWarning(string error)
        {
            return EventsHelper.GetCollectAicWarning(error);
        }

        /// <summary>
        /// The session is formatted by DateTimeHelper first; the helper receives only that string,
        /// not the DateTime.
        /// </summary>
        public LogEventInfo GetContainerImportHistoricalSessionError(DateTime session, string error)
        {
            var formattedSession = Ellavan.Spa.Common.DateTimeHelper.GetDateTimeWithTimeZoneString(session);
            return HostEventsHelper.GetSitContainerImportHistoricalSessionError(formattedSession, error);
        }

        public LogEventInfo GetItemImportHistoricalSessionError(DateTime session, string error)
        {
            var formattedSession = Ellavan.Spa.Common.DateTimeHelper.GetDateTimeWithTimeZoneString(session);
            return HostEventsHelper.GetSitItemImportHistoricalSessionError(formattedSession, error);
        }

        public LogEventInfo GetItemImportHistoricalSessionWarning(DateTime session, string warning)
        {
            var formattedSession = Ellavan.Spa.Common.DateTimeHelper.GetDateTimeWithTimeZoneString(session);
            return HostEventsHelper.GetSitItemImportHistoricalSessionWarning(formattedSession, warning);
        }
    }
}
