// Added: missing from the tree; written from its callers in this namespace (MsGraphEventCollector,
// MaapiEventFileParser, MsGraphAuditLogCollectorManagerTest, as Resources.X).
namespace Ellavan.O365.AzureAd.MsGraph
{
    internal static class Resources
    {
        public const string FileParseError = "The file {0} is not an audit log file.";
        public const string EventsCollectorPeriodInformation = "Collecting audit log events from {0} to {1}.";
        public const string InitialEventsCollectorPeriodInformation = "Collecting the initial audit log events from {0} to {1}.";
        public const string OutOfRangeEventsPeriodError = "Some audit log events may be lost: the last collected event is older than the period the service keeps. ";
        public const string OutOfRangeEventsPeriodInformation = "Last event collected: {0}; collection starts from {1}.";
        public const string RunTaskError = "The audit log collection task failed: ";

        /// <summary>The audit log activity the collector test run asks for.</summary>
        public const string MonitoringEventName = "Update user";
    }
}
