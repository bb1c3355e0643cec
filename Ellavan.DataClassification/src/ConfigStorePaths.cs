/*
 * Central table of configuration-store node paths and attribute names shared by the readers,
 * writers and converters. Node paths are backslash-separated with a leading and trailing
 * backslash. Most of them sit under the EllavanDataClassificationService root, and the taxonomy
 * entries sit under IxdevoClassificationApiService. Most members are static readonly fields and a
 * few are const; const values are copied into every referencing assembly at build time, so
 * changing one means rebuilding those assemblies.
 */
namespace Ellavan.DataClassification
{
    public static class ConfigStorePaths
    {
        public static readonly string DdcSqlSettingsNodePath = "\\EllavanDataClassificationService\\SqlConnection\\";
        public static readonly string DdcDatabaseSettingsNodePath = "\\EllavanDataClassificationService\\DatabaseSettings\\";
        /// <summary>
        /// ReportingSettingsNodePath and MonitoringPlansNodePath hold the same path, so both
        /// address one node.
        /// </summary>
        public static readonly string ReportingSettingsNodePath = "\\MonitoringPlans\\";
        public static readonly string DdcSettingsNodePath = "\\EllavanDataClassificationService\\";
        public static readonly string MonitoringPlansNodePath = "\\MonitoringPlans\\";
        public static readonly string MonitoringPlanNodeType = "MonitoringPlan";
        public static readonly string DdcMetaReportingSettingsNodePath = "\\EllavanDataClassificationService\\SqlMetaConnection\\";
        public static readonly string IxdevoRecordNameMappingSettingsNodePath = "\\EllavanDataClassificationService\\RecordNameMappingSettings\\";
        public static readonly string DdcApiEndpointSettingsNodePath = "\\EllavanDataClassificationService\\DdcApiEndpoint\\";
        public const string FilterOutNonsensitiveTaxonomiesAttribute = "FilterOutNonsensitiveTaxonomies";
        public const string IxdevoTaxonomiesNode = "\\IxdevoClassificationApiService\\Taxonomies\\";
        public const string TaxonomyNameAttribute = "TaxonomyName";


        /// <summary>
        /// AuditCoreXmlNodeConverter uses these five names both to read a Connection and to write
        /// one into a template, so renaming one changes both directions.
        /// </summary>
        public static readonly string SqlConnectionSqlServerAttribute = "SqlServer";
        public static readonly string SqlConnectionWindowsAuthenticationAttribute = "WindowsAuthentication";
        public static readonly string SqlConnectionUserNameAttribute = "UserName";
        public static readonly string SqlConnectionPasswordAttribute = "Password";
        public static readonly string SqlConnectionDatabaseAttribute = "Database";
        /// <summary>
        /// Three of these fields hold the same attribute name, Enabled; they differ only by the
        /// node on which the attribute is read or written.
        /// </summary>
        public static readonly string DatabaseCreatedAttribute = "Enabled";
        public static readonly string DdcServiceEnableAttribute = "Enabled";
        public static readonly string MonitoringPlanNameAttribute = "Name";
        /// <summary>
        /// ReportingSettings and AuditedSystems are child node names under each monitoring plan
        /// node, and ScopeItems is a child of each audited-system node.
        /// </summary>
        public static readonly string ReportingSettingsRootName = "ReportingSettings";
        public static readonly string SqlConnectionUseDefaultAttribute = "UseDefault";
        public static readonly string AuditedSystemsRootName = "AuditedSystems";
        public static readonly string AuditedSystemEnableAttribute = "Enabled";
        public static readonly string ScopeItemsRootName = "ScopeItems";
        public static readonly string ScopeItemValueAttribute = "ScopeItemValue";
        /// <summary>
        /// Type names for scope items, one per kind of storage or computer list.
        /// </summary>
        public static readonly string ScopeItemFileShareType = "FileShareSD";
        public static readonly string ScopeItemComputerType = "WindowsComputerList";
        public static readonly string ScopeItemCelerraType = "EMC_CELERRA";
        public static readonly string ScopeItemIsilonType = "EMC_ISILON";
        public static readonly string ScopeItemNetAppType = "NetAppSD";
        public static readonly string ScopeItemNutanixComputerType = "NUTANIX";
        public static readonly string ScopeItemSynologyComputerType = "SynologyStorage";
        public static readonly string ScopeItemQumuloComputerType = "QumuloStorage";

        /// <summary>
        /// StateAttribute and StatusDateTimeAttribute carry the same string, so both name one
        /// attribute on the status node.
        /// </summary>
        public static readonly string SitStatusNodePath = "\\EllavanDataClassificationService\\SitStatus\\";
        public static readonly string StateAttribute = "StatusDateTime";
        public static readonly string StatusDateTimeAttribute = "StatusDateTime";
        public static readonly string SitStatusDatabaseNodeName = "Database";
        public static readonly string SitStatusZeroSessionAttribute = "AllowZeroSession";
        public static readonly string SitStatusLastCompletedDateTimeAttribute = "LastCompletedDateTime";
        public static readonly string UploadStatusAttribute = "UploadStatus";
        public static readonly string SitStatusSessionTimeAttribute = "SessionTime";
        public static readonly string StateCompletedValue = "Completed";
        public static readonly string DatabaseVersionAttribute = "DatabaseVersion";

        /// <summary>
        /// "NA" names map to EllavanAuditorName and "IXDEVO" names to DataClassificationName in
        /// RecordNameMapping.
        /// </summary>
        public static readonly string RecordNameMappingServerNameInNANodeName = "AuditorName";
        /// <summary>
        /// GetRecordNameMapping reads this from each child of the record name mapping settings
        /// node, alongside AuditorName.
        /// </summary>
        public static readonly string RecordNameMappingServerNameInIXDEVONodeName = "DdcName";

        /// <summary>
        /// UserName and Password repeat the SQL connection attribute strings, so the two sets
        /// differ only by the node they are read from.
        /// </summary>
        public static readonly string ApiEndpointHostAttribute = "Host";
        public static readonly string ApiEndpointUserNameAttribute = "UserName";
        public static readonly string ApiEndpointPasswordAttribute = "Password";

        /// <summary>
        /// These taxonomy nodes live under the IxdevoClassificationApiService root, not the service
        /// root used by most paths above.
        /// </summary>
        public static readonly string PredefinedTaxonomiesNode = "\\IxdevoClassificationApiService\\SITConfigurations\\PredefinedTaxonomies\\";
        public static readonly string CustomTaxonomiesNode = "\\IxdevoClassificationApiService\\SITConfigurations\\CustomTaxonomies\\";
    }
}
