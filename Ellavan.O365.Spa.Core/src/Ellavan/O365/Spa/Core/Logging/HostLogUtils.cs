/*
 * Writes host-side error events, first checking whether an exception means the core service could
 * not be reached and, if so, logging that specific event in place of a generic unexpected-error
 * event.
 */
using System;
using global::Ellavan.Spa.Common.Core;
using global::Ellavan.Spa.Common.Core.Logging;
using global::Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.Logging
{
	public class HostLogUtils
	{
		public static void LogUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex, bool forceConfigurationExceptionAsError = false)
		{
			if (ex == null)
			{
				throw new ArgumentNullException(ResourceStrings.GetString(977374330));
			}
			// With force false, this returns when the service-unavailable event was just logged,
			// so the generic event is skipped; with force true, the check is short-circuited and
			// never runs, so a service-unavailable exception is logged only as an unexpected
			// error.
			if (!(forceConfigurationExceptionAsError || !LogConfigurationServiceCommunicationError(logWriter, ex)))
			{
				return;
			}
			global::Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(logWriter, HostEventsHelper.GetUnexpectedError(ex.Message));
		}

		public static bool LogConfigurationServiceCommunicationError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
		{
			if (ex == null)
			{
				throw new ArgumentNullException(ResourceStrings.GetString(977374343));
			}
			// The result is both the branch condition and the return value, so true always means
			// one event was written.
			bool isServiceUnavailable = CoreUtils.IsCoreServiceUnavailableError(ex);
			if (isServiceUnavailable)
			{
				global::Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(logWriter, HostEventsHelper.GetConfigurationServiceCommunicationError(ex.Message));
			}
			return isServiceUnavailable;
		}
	}
}
