/*
 * Creates the external settings for one item by pairing the inherited settings it is given with a
 * SitExternalReader for that item and its container node. The returned ExternalSettingsProxy lets
 * the reader's values override the inherited ones. The creation policy given to the constructor is
 * passed to every reader made here.
 */
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Sit.Config.External;

namespace Ellavan.O365.Spa.Sit.Config.External
{
    public class ExternalSettingsFactory : IContextCreationPolicy<IExternalSettings, IManagedObjectNode, HostItemKey, IExternalSettings>
    {
        private readonly IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> managedObjectConfigurationCreationPolicy;

        public ExternalSettingsFactory(IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> managedObjectConfigurationCreationPolicy)
        {
            this.managedObjectConfigurationCreationPolicy = managedObjectConfigurationCreationPolicy;
        }

        /// <summary>
        /// context1 is the container node, context2 the item key and context3 the inherited
        /// settings; the reader takes the key first and the node second.
        /// </summary>
        public IExternalSettings Create(IManagedObjectNode context1, HostItemKey context2, IExternalSettings context3)
        {
            SitExternalReader sitReader = new SitExternalReader(context2, context1, managedObjectConfigurationCreationPolicy);
            return new ExternalSettingsProxy(context3, sitReader);
        }
    }
}
