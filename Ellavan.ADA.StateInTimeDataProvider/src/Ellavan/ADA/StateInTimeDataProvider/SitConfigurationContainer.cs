using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Ellavan.AuditCore;

namespace Ellavan.ADA.StateInTimeDataProvider
{
    /// <summary>
    /// SiT configuration settings container
    /// </summary>
    public class SitConfigurationContainer
    {
        /// <summary>
        /// Defaults to enabled, so a missing or unreadable setting still lets the service run.
        /// </summary>
        private bool isSitServiceEnable = true;

        /// <summary>
        /// Determines if SiT service is enable
        /// </summary>
        public bool IsSitServiceEnable
        {
            set { isSitServiceEnable = value; }
            get { return isSitServiceEnable; }
        }

    }

    /// <summary>
    /// SiT configuration file loader
    /// </summary>
    public class SitConfigurationProvider
    {
        /// <summary>
        /// Load SiT configuration settings
        /// </summary>
        /// <param name="xmlStrConfig"> The string in xml format representing configuration </param>
        /// <param name="name">The name of node in configuration file with settings.</param>
        public SitConfigurationContainer Load(string xmlStrConfig, string name)
        {
            var nodes = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.Xml)
                .Deserialize(Encoding.UTF8.GetBytes(xmlStrConfig), NodeDeSerializationOpts.none);
            // First throws InvalidOperationException when no node is named ConfigurationRoot;
            // LoadConfig's catch does not cover this.
            var first = nodes.First(n => n.Name == "ConfigurationRoot");
            return this.LoadConfig(first, name);
        }

        /// <summary>
        /// Any lookup or parse failure is traced and swallowed, leaving the enabled-by-default
        /// container.
        /// </summary>
        private SitConfigurationContainer LoadConfig(Ellavan.AuditCore.IACNode configRootNode, string name)
        {
            SitConfigurationContainer configContainer = new SitConfigurationContainer();
            try
            {
                // The caller passes "CommonSettings" as name, so this reads CommonSettings nested
                // inside CommonSettings.
                var commonSettingsNode = configRootNode.GetChildByName("CommonSettings").GetChildByName(name);
                configContainer.IsSitServiceEnable = commonSettingsNode.GetAttributeBool("IsSitServiceEnable");
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("SitConfigurationProvider->LoadConfig" + ex.Message);
            }

            return configContainer;
        }
    }
}
