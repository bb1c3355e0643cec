/*
 * Central set of named loggers shared across the server, with one static field per area, each
 * created with its own category string. The static constructor configures logging once through
 * ServerLogConfigurator, before any member of the class is first used.
 */
using UAVR.Common;

namespace UAVR
{
    /// <summary>
    /// Provides trace rout for any type of log
    /// </summary>
    public static class TraceService
    {
        private static LogConfigurator _logConfigurator;

        /// <summary>
        /// Callers such as ServerEngineConfiguration and ManagedAgentsHandler read these fields
        /// directly and take the one for their area.
        /// </summary>
        public static ILogger CommonLogger = new CommonLogger("Ellavan.Uavr.Server");

        public static ILogger ConfigurationLogger = new CommonLogger("Ellavan.UAVR.Configuration.Reader");

        public static ILogger CommonRemoteRequestsLogger = new CommonLogger("Ellavan.Uavr.Server.RemoteRequests");

        public static ILogger ManagedObjectCollectionLogger = new CommonLogger("Ellavan.UAVR.Server.ManagedObjectCollection");

        public static ILogger ComputerCollectionLogger = new CommonLogger("Ellavan.UAVR.Server.ComputerCollection");

        public static ILogger GlobalRegistryLogger = new CommonLogger("Ellavan.UAVR.Server.GlobalRegistry");

        public static ILogger InstallationInfoLogger = new CommonLogger("Ellavan.UAVR.Server.InstallationInfo");

        public static ILogger TaskLogger = new CommonLogger("Ellavan.UAVR.Server.Tasks");

        public static ILogger RetentionTaskLogger = new CommonLogger("Ellavan.UAVR.Server.Tasks.Retention");

        public static ILogger ReportMailTaskLogger = new CommonLogger("Ellavan.UAVR.Server.Tasks.ReportMailing");

        public static ILogger SessionReplicationTaskLogger = new CommonLogger("Ellavan.UAVR.Server.Tasks.SessionReplication");

        public static ILogger SubscriptionSendTaskLogger = new CommonLogger("Ellavan.UAVR.Server.Tasks.SubscriptionSend");

        public static ILogger InstallationTaskLogger = new CommonLogger("Ellavan.UAVR.Server.Tasks.Installation");

        public static ILogger InstallationRemoteProcessLogger = new CommonLogger("Ellavan.UAVR.Server.Tasks.Installation.RemoteProcess");

        public static ILogger AgentRequestLogger = new CommonLogger("Ellavan.UAVR.Server.AgentsRequest");

        public static ILogger LoadSessionsLogger = new CommonLogger("Ellavan.UAVR.Server.Tasks.LoadSessions");

        /// <summary>
        /// Static field initializers run before this body, so all loggers exist when Configure
        /// runs. Configure runs once per process, as part of the type's static initialization.
        /// </summary>
        static TraceService()
        {
            _logConfigurator = new ServerLogConfigurator();
            _logConfigurator.Configure();
        }
    }
}
