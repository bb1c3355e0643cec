/*
 * Builds the reporting database ConnectionConfiguration from two node trees. The common
 * ReportingSettings node supplies the enabled flag, authentication mode, credentials, database
 * name and SQL Server instance. The collectors tree supplies the database version, found under the
 * collector named by the auditedSystemId given to the constructor. All nodes are opened with
 * GetChildByName, with no null checks, and disposed by nested using blocks.
 */
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Database.Configuration;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    using Ellavan.Common.Sit.Database;

    public class CommonDatabaseConnectionConfigurationConverter : IConverter<CommonAndCollectorsNodesPair, ConnectionConfiguration>
    {
        private readonly string auditedSystemId;

        public CommonDatabaseConnectionConfigurationConverter(string auditedSystemId)
        {
            // Convert uses this id to find the collector's child node, so it is required up front.
            this.auditedSystemId = Throw.IfNullElseReturn(auditedSystemId, "Id of collector is mandatory to get its database version.");
        }

        public ConnectionConfiguration Convert(CommonAndCollectorsNodesPair node)
        {
            string databaseName;
            bool isReportingEnabled;
            using (var reportingSettingsParametersNode = node.CommonNode.GetChildByName(NodeNames.Root.CommonSettings.ReportingSettings.Name))
            {
                databaseName = reportingSettingsParametersNode.GetAttributeString(NodeNames.Root.CommonSettings.ReportingSettings.Database);
                isReportingEnabled = reportingSettingsParametersNode.GetAttributeBool(NodeNames.Root.CommonSettings.ReportingSettings.Enabled);
                bool isWindowsAuthentication = reportingSettingsParametersNode.GetAttributeBool(NodeNames.Root.CommonSettings.ReportingSettings.WindowsAuthentication);
                string SQLLogin = reportingSettingsParametersNode.GetAttributeString(NodeNames.Root.CommonSettings.ReportingSettings.Password);
                string SQLUserName = reportingSettingsParametersNode.GetAttributeString(NodeNames.Root.CommonSettings.ReportingSettings.UserName);
                string SqlServerInstance = reportingSettingsParametersNode.GetAttributeString(NodeNames.Root.CommonSettings.ReportingSettings.SqlServerInstance);

                // Both collector-side nodes are disposed before the outer reporting node, after
                // the returned object has been built from values already read.
                using (var collectorNode = node.CollectorsNode.GetChildByName(auditedSystemId))
                using (var collectorReportingSettingsParametersNode = collectorNode.GetChildByName(NodeNames.Root.MetaInformation.Collectors.CollectorId.ReportingSettings.Name))
                {
                    var databaseVersion = collectorReportingSettingsParametersNode.GetAttributeInt32(NodeNames.Root.MetaInformation.Collectors.CollectorId.ReportingSettings.DatabaseVersion);

                    // The constructor takes these values by position, so this order must match its
                    // parameter list. The user name comes before the database, and the Password
                    // attribute's value is passed sixth.
                    return new ConnectionConfiguration(isReportingEnabled, isWindowsAuthentication, SQLUserName, databaseName, SqlServerInstance, SQLLogin, databaseVersion);
                }
            }
        }
    }
}
