/*
 * Builds the logger for real-time collection. Each record first passes a filter made from the
 * records already in the container's service log. Records that pass go both to that service log
 * file and to the given event logger.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using System;

namespace Ellavan.O365.AzureAd.Workflow
{
    internal static class AzureAdLoggerBuilder
    {
        public static ILogger CreateRealTimeLogger(Guid containerId, string repositoryPath, ILogger eventLogger)
        {
            var loggingManager = new LoggingManager(containerId, repositoryPath);
            var serviceRecordFile = loggingManager.GetServiceLogPath();
            var recordLogger = new ServiceLogger(serviceRecordFile);
            return
                new FilteringLogger(
                    new SmartServiceRecordFilter(() => recordLogger.GetRecords()).Filter,
                    new CompositeLoger(recordLogger, eventLogger)
                );
        }
    };
}
