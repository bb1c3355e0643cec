/*
 * Reads reporting connection settings from the config server. The container-specific node and the
 * common node are each fetched on first use and then cached. ReportingSettingsNode picks the
 * container node when the container's reporting settings are enabled, and the common node
 * otherwise. UserName, Password and WindowsAuthentication read from whichever node was picked.
 * Database and Enabled always read the container node, and SqlServerInstance always reads the
 * common node. Missing attributes fall back to an empty string or false, except
 * WindowsAuthentication, which defaults to true.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;
using System;
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ReportingSettingsLoader
    {
        private readonly IConfigServer configServer;
        private readonly Guid containerGuid;

        private IACNode containerReportingSettingsNode;
        private IACNode commonReportingSettingsNode;

        public ReportingSettingsLoader(IConfigServer configServer, Guid containerGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
        }

        public IACNode ContainerReportingSettingsNode
        {
            get
            {
                // Lazy cache: if the provider returns null, nothing is stored and the lookup runs
                // again on every access.
                if (containerReportingSettingsNode == null)
                {
                    containerReportingSettingsNode =
                        EllavanAuditorNodesProvider.GetContainerReportingSettingsNode(configServer, containerGuid);
                }

                return containerReportingSettingsNode;
            }
        }

        public IACNode CommonReportingSettingsNode
        {
            get
            {
                if (commonReportingSettingsNode == null)
                {
                    commonReportingSettingsNode =
                        configServer.RetrieveByPath(ConfigServerNames.CommonReportingSettingsPath);
                }

                return commonReportingSettingsNode;
            }
        }

        /// <summary>
        /// This reads the same attribute as Enabled, so a container with reporting enabled also
        /// supplies its own credentials instead of the common ones.
        /// </summary>
        private bool IsUseContainerSettings()
        {
            return ContainerReportingSettingsNode.GetAttributeBool(ConfigServerNames.ContainerReportingsSettingsEnabled, false);
        }

        public IACNode ReportingSettingsNode => IsUseContainerSettings() ? ContainerReportingSettingsNode : CommonReportingSettingsNode;

        public string Database => ContainerReportingSettingsNode.GetAttributeString(ConfigServerNames.ContainerReportingsSettingsDBName, string.Empty);

        public bool Enabled => ContainerReportingSettingsNode.GetAttributeBool(ConfigServerNames.ContainerReportingsSettingsEnabled, false);

        public string SqlServerInstance => CommonReportingSettingsNode.GetAttributeString(ConfigServerNames.CommonReportingsSettingsSQLServerInstance, string.Empty);

        public string UserName => ReportingSettingsNode.GetAttributeString(ConfigServerNames.CommonReportingsSettingsUsername, string.Empty);

        /// <summary>
        /// A new SecureString is built on every read; a missing password gives an empty one.
        /// </summary>
        public SecureString Password => SecureStringServices.StringToSecureString(ReportingSettingsNode.GetAttributeString(ConfigServerNames.CommonReportingsSettingsPassword, string.Empty));

        public bool WindowsAuthentication => ReportingSettingsNode.GetAttributeBool(ConfigServerNames.CommonReportingsSettingsWindowsAuthentication, true);
    }
}
