/*
 * Builds a scope item's real-time logger, which writes each record that passes the filter both to
 * the item's service log file and to the given event logger.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System;
    using Ellavan.Auditing.Services.EllavanLogging;
	
    internal static class ExchangeOnlineLoggerBuilder
    {
        public static ILogger CreateRealTimeLogger(Guid scopeItemId, string shortTermArchivePath, ILogger eventLoger)
        {
            var loggingManager = new LoggingManager(scopeItemId, shortTermArchivePath);
            var serviceLogPath = loggingManager.GetServiceLogPath();
            var serviceLoger = new ServiceLogger(serviceLogPath);
            // The lambda defers reading the log file until the filter invokes it.
            return
                new FilteringLogger(
                    new SmartServiceRecordFilter(() => serviceLoger.GetRecords() /*loader data from logs*/).Filter,
                    new CompositeLoger(serviceLoger, eventLoger));
        }
    }
}
