/*
 * Fixed identifiers and file-system names for the Teams collector: its id, name and database code,
 * the event log names, the folder and file names for session and SPO data, the licence lookup
 * strings, the console writer's severity tags and the trace settings location. All are const, so
 * assemblies that reference them keep copies of the values until they are rebuilt.
 */
namespace Ellavan.O365.Teams.Common
{
    public class Constants
    {
        public const int CollectorDatabaseCode = 59;
        public const string CollectorID = "e59614da-fbd6-4470-876e-7a54425adaa8";
        public const string CollectorName = "Microsoft Teams";
        public const string CollectorSiteCode = "teams";
        public const string EventLogName = "Ellavan Auditor";
        public const string EventLogSource = "MS Teams Audit Service";
        /// <summary>
        /// MailACNodesBufferName holds this same value, so the two names are interchangeable as
        /// strings.
        /// </summary>
        public const string ACNodesBufferName = "ActivityRecords";
        public const string MailACNodesBufferName = "ActivityRecords";
        public const string TempFolderPrefix = "Temp_";
        public const string TempFolderSuffix = ".temp";
        public const string ShortTermFolder = "MS Teams Auditing";
        public const string SessionsFolder = "Sessions";
        public const string AuditRecordsFolder = "AuditRecords";
        public const string EmailRecordsFolder = "EmailRecords";
        public const string SitSessionsFolder = "SitSessions";
        public const string AzureADFolder = "AzureAD";
        public const string SPOFolder = "SPO";
        /// <summary>
        /// This is the same value as ShortTermFolder, just as SPOIntegrationFolder equals
        /// SPOFolder.
        /// </summary>
        public const string LogFolder = "MS Teams Auditing";
        public const string ItemsDataFile = "ItemsData.xml";
        public const string CollectorSettingsFile = "CollectorSettings.xml";
        public const string CollectionResultFile = "CollectionResult.txt";
        public const string SPOIntegrationFolder = "SPO";
        public const string SPOChangesFolder = "Changes";
        public const string SPOSitsFolder = "StateInTime";
        public const string SPOActivityFolder = "Activities";
        public const string SPOEventsFolder = "Events";

        // Licence: the Teams licence is looked up by the collector's id; its usage is written per
        // scope item under the licence usage node.
        public const string TeamsLicenseName = CollectorID;
        /// <summary>
        /// A format string, for example string.Format(AbsentLicenseErrorMessage, "usage") gives: No
        /// usage found for the Microsoft Teams licence.
        /// </summary>
        public const string AbsentLicenseErrorMessage = "No {0} found for the Microsoft Teams licence.";
        public const string ItemTypeUsers = "Users";
        public const string ItemsCell = "ItemsCell";
        public const string AttributeUsage = "Usage";
        public const string AttributeUpdated = "Updated";
        public const bool UpdatedNow = true;

        // Console writer: prefix, timestamp, severity tag, message.
        public const string ConsoleWriterName = "Console";
        public const string Prefix = "> ";
        /// <summary>
        /// Each severity tag already carries a space on both sides, so it is concatenated without
        /// any extra separator.
        /// </summary>
        public const string DebugStrPrefix = " [Debug] ";
        public const string ErrorStrPrefix = " [Error] ";
        public const string InfoStrPrefix = " [Info] ";
        public const string VerboseStrPrefix = " [Verbose] ";
        public const string WarningStrPrefix = " [Warning] ";
        public const string Space = " ";

        // Health log (the Windows event log).
        public const string LogNameApplication = EventLogName;
        public const string SourceNameEllavan = EventLogSource;
        public const string MessageResourceFile = "Ellavan.O365.Teams.EventMessages.dll";

        // Trace settings: TraceSettings.xml under the short-term data folder of the collector.
        public const string LoggerFileName = "TraceSettings.xml";
        /// <summary>
        /// Evaluates to \MS Teams Auditing: a single leading backslash before the short-term folder
        /// name.
        /// </summary>
        public const string LoggerDataPath = "\\" + ShortTermFolder;
    }
}
