// Written from their callers (172 TaskService, BackgroundTaskManager, ServiceHostProxy) and modelled on
// their SharePoint Online twins (120 Ellavan.O365.Spa.Core.Logging.HostLogEventFactory and
// StateInTimeLogEventFactory): they hand out the host's health-log events through the interfaces of 141.
using System;
using System.Globalization;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Logging
{
    /// <summary>The events of the configuration synchronizer, the e-mail sender and the report reader; holds no state.</summary>
    public class HostLogEventFactory : IConfigSynchronizerLogEventFactory, IEmailSenderLogEventFactory, IDataSetReaderLogEventFactory, IDeleteRepoTempLogEventFactory
    {
        public LogEventInfo GetAddItemError(string itemName, string errorMsg) => HostEventsHelper.GetAddItemError(itemName, errorMsg);
        public LogEventInfo GetRemoveItemError(string itemName, string errorMsg) => HostEventsHelper.GetRemoveItemError(itemName, errorMsg);
        public LogEventInfo GetUpgradeItemError(string itemName, string errorMsg) => HostEventsHelper.GetUpgradeItemError(itemName, errorMsg);
        public LogEventInfo GetValidateItemError(string itemName, string errorMsg) => HostEventsHelper.GetValidateItemError(itemName, errorMsg);
        public LogEventInfo GetDuplicateItemWarning(string itemName) => HostEventsHelper.GetDuplicateItemWarning(itemName);
        public LogEventInfo GetSendEmailError(string recepient, string error) => HostEventsHelper.GetSendEmailError(recepient, error);
        public LogEventInfo GetSendEmailUnexpectedError(string error) => HostEventsHelper.GetSendEmailUnexpectedError(error);
        public LogEventInfo GetOpenReaderError(string error) => HostEventsHelper.GetOpenReaderError(error);
        public LogEventInfo GetLoadRecordError(string error) => HostEventsHelper.GetLoadRecordError(error);
        public LogEventInfo CannotDeleteTemporaryDataEvent(string error) => HostEventsHelper.GetCannotDeleteTemporaryDataEvent(error);
    }

    /// <summary>The state-in-time events of the host; holds no state.</summary>
    public class StateInTimeLogEventFactory : IStateInTimeLogEventFactory
    {
        public int[] GetSpecialInsertionStringIds() => HostEventsHelper.HostSpecialInsertionStringIds;
        public LogEventInfo GetCommonError(string error) => HostEventsHelper.GetSitCommonError(error);
        public LogEventInfo GetCommonWarning(string warning) => HostEventsHelper.GetSitCommonWarning(warning);
        public LogEventInfo GetContainerError(string error) => HostEventsHelper.GetSitContainerError(error);
        public LogEventInfo GetContainerWarning(string warning) => HostEventsHelper.GetSitContainerWarning(warning);
        public LogEventInfo GetItemError(string error) => HostEventsHelper.GetSitItemError(error);
        public LogEventInfo GetItemWarning(string warning) => HostEventsHelper.GetSitItemWarning(warning);
        public LogEventInfo GetItemCollectError(string error) => HostEventsHelper.GetSitItemCollectError(error);
        public LogEventInfo GetItemCollectFailed(string error) => HostEventsHelper.GetSitItemCollectFailed(error);
        public LogEventInfo GetItemCollectWarning(string error) => HostEventsHelper.GetSitItemCollectWarning(error);
        public LogEventInfo GetContainerImportHistoricalSessionError(DateTime session, string error) => HostEventsHelper.GetSitContainerImportHistoricalSessionError(Format(session), error);
        public LogEventInfo GetItemImportHistoricalSessionWarning(DateTime session, string warning) => HostEventsHelper.GetSitItemImportHistoricalSessionWarning(Format(session), warning);
        public LogEventInfo GetItemImportHistoricalSessionError(DateTime session, string error) => HostEventsHelper.GetSitItemImportHistoricalSessionError(Format(session), error);

        private static string Format(DateTime session) => session.ToString("o", CultureInfo.InvariantCulture);
    }
}
