/*
 * Supplies the configuration extractor with the audited system id and the names of the
 * configuration nodes it reads at collector, managed object and item level. All four values are
 * resolved once in the constructor and returned unchanged afterwards.
 */
using Ellavan.O365.Spa.Core;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings;
using Ellavan.Spa.Common.Sit.Config.Extractor;

namespace Ellavan.O365.Spa.Sit.Config
{
    internal class ConfigurationExtractorParameters : IConfigurationExtractorParameters
    {
        private readonly string auditedSystemId;
        private readonly string collectorSitSettingsNodeName;
        private readonly string managedObjectSitSettingsNodeName;
        private readonly string itemSitSettingsNodeName;

        public ConfigurationExtractorParameters()
        {
            // The id is the string form of the product's AuditSystemId. The three node names are
            // the Name of static node descriptors brought in through the using static directives
            // above.
            auditedSystemId = ProductInfo.Get().AuditSystemId.ToString();
            collectorSitSettingsNodeName = SpoCollectorSettingsNode.SpoSitConfiguration.Name;
            managedObjectSitSettingsNodeName = SpaOnlineCollectorNode.SPOConfiguration.Name;
            itemSitSettingsNodeName = SpaOnlineCollectorNode.ScopeItems.Item.SPOConfiguration.Name;
        }
        public string AuditedSystemId => auditedSystemId;
        public string CollectorSitSettingsNodeName => collectorSitSettingsNodeName;
        public string ManagedObjectSitSettingsNodeName => managedObjectSitSettingsNodeName;
        public string ItemSitSettingsNodeName => itemSitSettingsNodeName;
    }
}
