/*
 * Holds the path and element names shared by the configuration code. The longer paths are
 * slash-separated and extend CommonSettingsPath under the CollectorConfiguration root.
 */
using System;

namespace Ellavan.UAVR.ConfigurationModel
{
    public static class ConfigSettingsConstants
    {
        public static readonly string CommonSettingsPath = "CollectorConfiguration/CommonSettings";
        public static readonly string MetaInformationPath = "CollectorConfiguration/CommonSettings/MetaInformation";
        public static readonly string ManagedObjectsPath = "CollectorConfiguration/CommonSettings/ManagedObjects";
        /// <summary>
        /// Runs through an AuditArchive element, the same name that
        /// TriggeredReportLogArchiveSettingsPath holds.
        /// </summary>
        public static readonly string LtsPath =
            "CollectorConfiguration/CommonSettings/AuditArchive/ArchiveRoot/LongTermArchiving";
        public static readonly string CollectorGuid =
            "{D5CC610A-EDAA-482C-8C93-BB85112BCC49}";

        public static readonly string ManagedObjectTypeGuid =
            "{852B3183-2F3D-4B4F-82F0-F9156261A6E4}";

        public static readonly string TypeGuidAttribute = "TypeGuid";

        public static readonly string AuditedSystem = "AuditedSystem";

        /// <summary>
        /// Built once at type initialization, where it evaluates to "/AuditedSystem[". Static
        /// initializers run in textual order, so AuditedSystem must stay declared above this field;
        /// otherwise the format would receive null and yield "/[".
        /// </summary>
        public static readonly string AuditedSystemPathPart = String.Format("/{0}[", AuditedSystem);

        public static readonly string ManagedObjectsDataCollectionStatus = "MonitoredObjectStatus";

        public static readonly string DataCollectionStatus = "DataCollectionStatus";

        public static readonly string ItemStatuses = "MonitoredItemStatuses";

        public static readonly string MonitoredItemsStatusPath = "CollectorConfiguration/CommonSettings/MonitoredItemStatuses";

        /// <summary>
        /// Same text as ItemStatuses and as the last segment of MonitoredItemsStatusPath.
        /// </summary>
        public static readonly string MonitoredItemsStatusName = "MonitoredItemStatuses";

        public static readonly string LicensePath = "CollectorConfiguration/CommonSettings/License";

        // Names under CommonSettingsPath, LtsPath and a managed object, read by 158 ConfigurationHelper.
        public static readonly string SmtpSettingsPath = "SmtpSettings";

        /// <summary>
        /// From here on the values are single element names with no slash, unlike the full paths
        /// above.
        /// </summary>
        public static readonly string UAVRCommonSettingsPath = "UAVR";

        public static readonly string TriggeredReportLogArchiveSettingsPath = "AuditArchive";

        public static readonly string TriggeredReportLogArchiveCredentialsPath = "Credentials";

        public static readonly string DefaultAccountDefinitionPath = "DefaultAccount";

        /// <summary>
        /// ConnectionPathPart and ConfigurationPathPart are bare segment names; neither carries a
        /// slash.
        /// </summary>
        public static readonly string ConnectionPathPart = "Connection";

        public static readonly string ConfigurationPathPart = "Configuration";

        // Read by 175 MailSender: the collector's tasks under a managed object.
        public static readonly string TasksSubPath = "Tasks";
    }
}
