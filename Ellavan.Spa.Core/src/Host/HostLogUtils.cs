// Written from its callers (172 ServiceHostProxy, TaskService, TaskServiceHost, BackgroundTaskManager)
// and modelled on its SharePoint Online twin (120 Ellavan.O365.Spa.Core.Logging.HostLogUtils): writes
// an exception to a health log as the host's unexpected-error events.
using System;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Logging
{
    public static class HostLogUtils
    {
        /// <summary>An item's unexpected error; a configuration-service failure is logged only as that.</summary>
        public static void LogUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException(nameof(ex));
            if (LogConfigurationServiceCommunicationError(logWriter, ex))
                return;
            LogUtils.LogEvent(logWriter, HostEventsHelper.GetUnexpectedError(ex.Message));
        }

        /// <summary>An unexpected error outside any one item (the container's common log).</summary>
        public static void LogCommonUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
        {
            LogUnexpectedError(logWriter, ex);
        }

        /// <summary>An unexpected error of the service itself.</summary>
        public static void LogCommonServiceUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException(nameof(ex));
            LogUtils.LogEvent(logWriter, HostEventsHelper.GetCommonServiceUnexpectedError(ex.Message));
        }

        private static bool LogConfigurationServiceCommunicationError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
        {
            bool isServiceUnavailable = CoreUtils.IsCoreServiceUnavailableError(ex);
            if (isServiceUnavailable)
                LogUtils.LogEvent(logWriter, HostEventsHelper.GetConfigurationServiceCommunicationError(ex.Message));
            return isServiceUnavailable;
        }
    }
}
