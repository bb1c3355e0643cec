using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.AuditCoreHelpers
{
    /// <summary>
    /// This class is intended to provide instances of 
    /// <see cref="ContainerConfigurationLoader"/> and <see cref="ScopeConfigurationLoader"/>
    /// each time new instance is being requested.
    /// Since manual creation of instance is impossible due to several "internal"
    /// modifiers in classes signatures, this class purpose is to provide 
    /// a clean way to retrieve instances of such classes
    /// </summary>
    public static class ConfigurationLoaderProvider
    {
        /// <summary>
        /// This method returns instance of <see cref="ContainerConfigurationLoader"/>
        /// </summary>
        /// <param name="container"><see cref="Guid"/> of the container</param>
        /// <returns>Instance of <see cref="ContainerConfigurationLoader"/></returns>
        public static ContainerConfigurationLoader GetContainerConfiguration(Guid container)
        {
            // The instance comes from the factory on every call, so the loader does not keep a
            // server of its own.
            IConfigServer cfgServer = ConfigServerFactory.GetInstance();
            return new ContainerConfigurationLoader(cfgServer, container);
        }

        /// <summary>
        /// This method returns instance of <see cref="ScopeConfigurationLoader"/>
        /// </summary>
        /// <param name="dataSource"><see cref="Guid"/> of the datasource</param>
        /// <param name="container"><see cref="Guid"/> of the container</param>
        /// <param name="scopeItem"><see cref="Guid"/> of the scope item</param>
        /// <returns>Instance of <see cref="ScopeConfigurationLoader"/></returns>
        public static ScopeConfigurationLoader GetScopeItemConfiguration(Guid dataSource, Guid container, Guid scopeItem)
        {
            IConfigServer cfgServer = ConfigServerFactory.GetInstance();
            // The constructor takes container before dataSource, unlike this method's order, so
            // swapping the arguments here would mix up the two Guids.
            return new ScopeConfigurationLoader(cfgServer, container, dataSource, scopeItem);
        }
    }
}
