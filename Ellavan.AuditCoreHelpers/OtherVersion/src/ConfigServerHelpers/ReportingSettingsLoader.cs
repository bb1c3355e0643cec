/*
 * Reads a container's reporting database settings from either the container's own reporting node
 * or a common reporting node. Both nodes are retrieved on first use and cached separately.
 * ReportingSettingsNode chooses between them from the container's use-common flag. Database and
 * Enabled always come from the container node, SqlServerInstance always from the common node, and
 * the credential properties follow the flag.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{

    public class ReportingSettingsLoader
    {

        readonly IConfigServer configServer;
        readonly Guid containerGuid;
        IACNode reportingSettingsNode;
        IACNode commonNode;

        public ReportingSettingsLoader(IConfigServer configServer, Guid containerGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
        }

        public IACNode ContainerReportingSettingsNode
        {
            get
            {
                if (reportingSettingsNode == null)
                    reportingSettingsNode = EllavanAuditorNodesProvider.GetContainerReportingSettingsNode(configServer, containerGuid);
                return reportingSettingsNode;
            }
        }

        public IACNode CommonReportingSettingsNode
        {
            get
            {
                if (commonNode == null)
                    commonNode = configServer.RetrieveByPath(ConfigServerNames.CommonReportingSettingsPath);
                return commonNode;
            }
        }

        bool UseCommonSettings
        {
            get
            {
                // A missing flag counts as false, so the container's own settings are used by
                // default.
                return ContainerReportingSettingsNode.GetAttributeBool(ConfigServerNames.UseCommonReportingSettingsAttribute, false);
            }
        }

        /// <summary>
        /// Example: with the flag set to true, UserName, Password and WindowsAuthentication are all
        /// read from the common node while Database still comes from the container node.
        /// </summary>
        public IACNode ReportingSettingsNode
        {
            get
            {
                if (UseCommonSettings)
                {
                    return CommonReportingSettingsNode;
                }
                else
                {
                    return ContainerReportingSettingsNode;
                }
            }
        }
        
        public string Database { get { return ContainerReportingSettingsNode.GetAttributeString(ConfigServerNames.DatabaseAttribute, string.Empty); }}
        public bool Enabled { get { return ContainerReportingSettingsNode.GetAttributeBool(ConfigServerNames.EnabledAttribute, false); } }
        /// <summary>
        /// Read from the common node regardless of the flag.
        /// </summary>
        public string SqlServerInstance { get { return CommonReportingSettingsNode.GetAttributeString(ConfigServerNames.SqlServerInstance, string.Empty); } }
        public string UserName { get { return ReportingSettingsNode.GetAttributeString(ConfigServerNames.ReportingUserName, string.Empty); } }
        public SecureString Password { get { return SecureStringServices.StringToSecureString(ReportingSettingsNode.GetAttributeString(ConfigServerNames.ReportingPasswordAttribute, string.Empty)); } }
        /// <summary>
        /// Windows authentication is assumed when the attribute is absent.
        /// </summary>
        public bool WindowsAuthentication { get { return ReportingSettingsNode.GetAttributeBool(ConfigServerNames.WindowsAuthenticationAttribute, true); } }
        

    }
}
