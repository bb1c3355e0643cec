/*
 * Gives the configuration extractor four strings: the audited system id from the product info,
 * turned into text with ToString, and the names of three settings nodes, one in the collector
 * settings tree and two in the audited systems tree. All four are read once in the constructor
 * into readonly fields, and the getters return those captured values.
 */
using Ellavan.Spa.Common.Sit.Config.Extractor;

namespace Ellavan.Spa.Sit.Config
{
    class ConfigurationExtractorParameters : IConfigurationExtractorParameters
    {
        readonly string m_auditedSystemId;
        readonly string m_collectorSitSettingsNodeName;
        readonly string m_managedObjectSitSettingsNodeName;
        readonly string m_itemSitSettingsNodeName;

        public ConfigurationExtractorParameters()
        {
            m_auditedSystemId = Core.ProductInfo.Get().AuditSystemId.ToString();
            m_collectorSitSettingsNodeName = Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.Name;
            m_managedObjectSitSettingsNodeName = Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.Name;
            m_itemSitSettingsNodeName = Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.Name;
        }

        public string AuditedSystemId { get { return m_auditedSystemId; } }
        public string CollectorSitSettingsNodeName { get { return m_collectorSitSettingsNodeName; } }
        public string ManagedObjectSitSettingsNodeName { get { return m_managedObjectSitSettingsNodeName; } }
        public string ItemSitSettingsNodeName { get { return m_itemSitSettingsNodeName; } }
    }
}
