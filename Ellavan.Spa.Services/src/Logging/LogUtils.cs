// Kept in this assembly, not in Ellavan.Spa.Core: 172 imports both logging namespaces and names LogUtils
// unqualified. Written from its callers in 171 (DefaultDataCollectionTask, BackgroundTaskManager, the
// synchronization tasks, SpaInstanceHost, ConfigurationService) and modelled on its SharePoint Online
// twin (120 Ellavan.O365.Spa.Core.Logging.LogUtils): writes an exception to a health log as the
// instance's unexpected-error events.
using System;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Logging
{
    internal static class LogUtils
    {
        /// <summary>The same as Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent.</summary>
        public static void LogEvent(IDataSetWriter<LogEventInfo> writer, LogEventInfo source)
        {
            Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(writer, source);
        }

        /// <summary>
        /// A configuration-service or network failure is logged with its own event in place of the
        /// generic one, never in addition to it.
        /// </summary>
        public static void LogUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException(nameof(ex));
            if (CoreUtils.IsCoreServiceUnavailableError(ex))
                LogEvent(logWriter, EventsHelper.GetConfigurationServiceCommunicationError(ex.Message));
            else
                LogEvent(logWriter, EventsHelper.GetUnexpectedError(ex.Message));
        }
    }
}
