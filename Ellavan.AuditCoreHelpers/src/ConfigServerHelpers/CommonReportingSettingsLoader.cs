/*
 * Reads the common reporting database settings from one configuration node, which is fetched
 * lazily from a fixed path and cached in the instance. Each property reads its attribute on every
 * access and falls back to a default: empty strings for text, false for Enabled and true for
 * Windows authentication.
 */
using System.Security;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class CommonReportingSettingsLoader
    {
        private readonly IConfigServer configServer;
        private IACNode reportingSettingsNode;

        public CommonReportingSettingsLoader(IConfigServer configServer)
        {
            this.configServer = configServer;
        }

        public IACNode ReportingSettingsNode
        {
            get
            {
                // A null node is not cached, so the next access repeats the lookup.
                if (reportingSettingsNode == null)
                {
                    reportingSettingsNode = configServer.RetrieveByPath(ConfigServerNames.CommonReportingSettingsPath);
                }
                return reportingSettingsNode;
            }
        }

        public string Database
        {
            get { return ReportingSettingsNode.GetAttributeString(ConfigServerNames.Database, string.Empty); }
        }

        public bool Enabled
        {
            get { return ReportingSettingsNode.GetAttributeBool(ConfigServerNames.Enabled, false); }
        }

        public string SqlServerInstance
        {
            get { return ReportingSettingsNode.GetAttributeString(ConfigServerNames.SqlServerInstance, string.Empty); }
        }

        public string UserName
        {
            get { return ReportingSettingsNode.GetAttributeString(ConfigServerNames.SqlServerUserName, string.Empty); }
        }

        public SecureString Password
        {
            // A new SecureString is built on each access, holding an empty value when the
            // attribute is missing.
            get { return SecureStringServices.StringToSecureString(ReportingSettingsNode.GetAttributeString(ConfigServerNames.Password, string.Empty)); }
        }

        public bool WindowsAuthentication
        {
            // Its default is true, so a node without this attribute reports Windows authentication
            // as on.
            get { return ReportingSettingsNode.GetAttributeBool(ConfigServerNames.SqlServerWindowsAuthentication, true); }
        }
    }
}
