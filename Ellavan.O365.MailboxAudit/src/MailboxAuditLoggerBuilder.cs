/*
 * Builds a real-time logger that passes each record through a filter, then to both the scope's
 * service log under the tenant audit path and the given real-time logger. The filter receives a
 * callback that reads the service log's records, not a copy taken at build time.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.O365.ExchangeOnline;

namespace Ellavan.O365.MailboxAudit
{
    class MailboxAuditLoggerBuilder
    {
        public static ILogger CreateRealTimeLogger(System.Guid scopeId, string tenantAuditPath, ILogger realtimeLogger)
        {
            LoggingManager filteringLogs = new LoggingManager(scopeId, tenantAuditPath);
            string loggerPath = filteringLogs.GetServiceLogPath();
            ServiceLogger originalLogs = new ServiceLogger(loggerPath, false);
            var filteringLogger = new FilteringLogger(new SmartServiceRecordFilter(() => { return originalLogs.GetRecords(); }).Filter, new CompositeLoger(originalLogs, realtimeLogger));
            return filteringLogger;
        }
    }
}
