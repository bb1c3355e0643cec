using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.Spa.Common.Sit.Config.Provider
{
    /// <summary>
    /// Lost interface, written from its implementations (ConfigurationProvider, its cache and event
    /// decorators, ConfigurationProviderThreadSafe): the common and per-container configurations,
    /// refreshed on demand, made from the configuration and audit archive root nodes it is handed.
    /// </summary>
    internal interface IConfigurationProvider :
        IConfigurationNodesHolder,
        IRefreshableProvider<CommonConfiguration>,
        IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>>
    {
    }

    /// <summary>
    /// Lost interface, written from its callers (ConfigurationProviderThreadSafe, 147's
    /// ConfigurationProviderFactory and host, 172's service host): the side of the configuration
    /// provider that the host hands the configuration and audit archive root nodes to.
    /// </summary>
    public interface IConfigurationNodesHolder :
        IHolder<IConfigurationRootNode>,
        IHolder<IAuditArchiveRootNode>,
        // 170's service host owns and disposes the holder it is handed (SetHostResource).
        System.IDisposable
    {
    }
}
