// Written from its callers (172 ServiceHost, ServiceHostProxy, TaskService, BackgroundTaskManager,
// ContainerLogWriterFactory, and the log-event factories beside it) and modelled on its SharePoint
// Online twin (120 Ellavan.O365.Spa.Core.Logging.HostEventsHelper), whose ids it shares where the
// event is the same: the health-log events of the on-premises SharePoint auditor's host.
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Logging
{
    /// <summary>Each factory returns a new LogEventInfo; an id must not be reused once written.</summary>
    public static class HostEventsHelper
    {
        /// <summary>Events whose insertion strings the log writers treat specially (the item connect error).</summary>
        public static int[] HostSpecialInsertionStringIds = new[] { 2020 };

        public static LogEventInfo GetCollectionStartEvent()
        {
            return new LogEventInfo
            {
                Id = 2010,
                Category = 1,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetCollectionCompleteSuccessEvent()
        {
            return new LogEventInfo
            {
                Id = 2011,
                Category = 1,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetCollectionCompleteWarningEvent()
        {
            return new LogEventInfo
            {
                Id = 2012,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetCollectionCompleteErrorEvent()
        {
            return new LogEventInfo
            {
                Id = 2013,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetConnectItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(itemName, errorMsg)
            {
                Id = 2020,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetCommonStartServiceEvent()
        {
            return new LogEventInfo
            {
                Id = 3101,
                Category = 1,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetCommonStopServiceCommonEvent()
        {
            return new LogEventInfo
            {
                Id = 3102,
                Category = 1,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetIncompleteSyncTaskEvent()
        {
            return new LogEventInfo
            {
                Id = 3111,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetAddItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(itemName, errorMsg)
            {
                Id = 3112,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetUpgradeItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(itemName, errorMsg)
            {
                Id = 3113,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetValidateItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(itemName, errorMsg)
            {
                Id = 3114,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetRemoveItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(itemName, errorMsg)
            {
                Id = 3115,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetDuplicateItemWarning(string itemValue)
        {
            return new LogEventInfo(itemValue)
            {
                Id = 3116,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetCommonServiceUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3117,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3118,
                Category = 1,
                Level = LogEventLevel.Fatal
            };
        }

        public static LogEventInfo GetConfigurationServiceCommunicationError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3119,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSendEmailUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3121,
                Category = 4,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSitCommonError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3201,
                Category = 2,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetSitCommonWarning(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3202,
                Category = 2,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSitContainerError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3203,
                Category = 2,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetSitContainerWarning(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3204,
                Category = 2,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSitItemError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3205,
                Category = 2,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetSitItemWarning(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3206,
                Category = 2,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSitItemCollectError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3207,
                Category = 2,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetSitItemCollectFailed(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3208,
                Category = 2,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetSitItemCollectWarning(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3209,
                Category = 2,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSitContainerImportHistoricalSessionError(string session, string errorMsg)
        {
            return new LogEventInfo(session, errorMsg)
            {
                Id = 3210,
                Category = 2,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetSitItemImportHistoricalSessionWarning(string session, string errorMsg)
        {
            return new LogEventInfo(session, errorMsg)
            {
                Id = 3211,
                Category = 2,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSitItemImportHistoricalSessionError(string session, string errorMsg)
        {
            return new LogEventInfo(session, errorMsg)
            {
                Id = 3212,
                Category = 2,
                Level = LogEventLevel.Error
            };
        }
        public static LogEventInfo GetSendEmailError(string recepient, string errorMsg)
        {
            return new LogEventInfo(recepient, errorMsg) { Id = 3120, Category = 4, Level = LogEventLevel.Warn };
        }

        public static LogEventInfo GetCannotDeleteTemporaryDataEvent(string errorMsg)
        {
            return new LogEventInfo(errorMsg) { Id = 3122, Category = 1, Level = LogEventLevel.Warn };
        }

        public static LogEventInfo GetOpenReaderError(string errorMsg)
        {
            return new LogEventInfo(errorMsg) { Id = 3123, Category = 1, Level = LogEventLevel.Error };
        }

        public static LogEventInfo GetLoadRecordError(string errorMsg)
        {
            return new LogEventInfo(errorMsg) { Id = 3124, Category = 1, Level = LogEventLevel.Error };
        }
    }
}
