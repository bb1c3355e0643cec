// Written from its caller (172 TaskService: whether the monitoring plan's audit is on, and the plan
// named in the change summary e-mail) and modelled on its SharePoint Online twins (120
// Ellavan.O365.Spa.Core.Configurations.ConfigurationHelper, 121 Configurations.Interfaces.Configuration).
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using ManagedObjectItem = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item;
using SpaCollectorNode = Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode;

namespace Ellavan.Spa.Core.Configurations.Interfaces
{
    /// <summary>The settings of a managed object for the on-premises SharePoint auditor that its host reads.</summary>
    public class Configuration
    {
        public Configuration(string account)
        {
            Account = account;
        }

        public string Account { get; }

        /// <summary>Audit of the managed object and of its Spa collector is on; off until loaded.</summary>
        public bool Enabled { get; set; }
    }
}

namespace Ellavan.Spa.Core.Common.Configurations
{
    public class ConfigurationHelper : Ellavan.Spa.Common.Core.Configurations.ConfigurationHelper
    {
        /// <summary>
        /// The managed object's switch, then its Spa collector's (which can turn it off, never on). With
        /// itemsRequired false, a missing attribute or collector keeps the current value.
        /// </summary>
        public void Load(IManagedObjectNode source, Ellavan.Spa.Core.Configurations.Interfaces.Configuration configuration, string account, bool itemsRequired = true)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            configuration.Enabled = source.GetNode().GetAttributeBool(ManagedObjectItem.Enabled, itemsRequired, configuration.Enabled);
            if (!configuration.Enabled)
                return;
            using (IACNode collectorNode = itemsRequired ? source.GetSpaCollectorNode() : source.TryGetSpaCollectorNode())
            {
                if (collectorNode != null)
                    configuration.Enabled = collectorNode.GetAttributeBool(SpaCollectorNode.Enabled, itemsRequired, configuration.Enabled);
            }
        }

        public IManagedObject GetManagedObject(IManagedObjectNode source)
        {
            var name = GetManagedObjectName(source);
            return new ManagedObject { Name = name, DisplayName = name };
        }
    }
}
