using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Configuration.License;
using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.Configuration;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Configuration
{
    /// <summary>
    /// Single entry point for all configuration snapshots; each property exposes one provider, so
    /// consumers read current values through it instead of caching parsed results themselves.
    /// </summary>
    public interface IConfigurationProvider
    {
        /// <summary>
        /// Refresh configuration
        /// </summary>
        void Refresh(ICancellationToken cancellationToken);
        /// <summary>
        /// License configuration
        /// </summary>
        IProvider<ILicenseData> LicenseProvider { get; }
        /// <summary>
        /// Configuration
        /// </summary>
        IProvider<CommonConfiguration> CommonConfigurationProvider { get; }
        /// <summary>
        /// RemoteSessions Configuration
        /// </summary>
        IProvider<RemoteSessionsConfiguration> RemoteSessionsConfigurationProvider { get; }
        /// <summary> 
        /// Container state 
        /// </summary> 
        IProvider<IReadOnlyDictionary<ContainerKey, ContainerState>> ContainersProvider { get; }
        /// <summary>
        /// Items For Container
        /// </summary>
        IProvider<ContainerKey, ICollection<ItemKey>> ItemsProvider { get; }
        /// <summary>
        /// Container
        /// </summary>
        IProvider<ContainerKey, ContainerConfiguration> ContainerConfigurationProvider { get; }
        /// <summary>
        /// Item
        /// </summary>
        IProvider<ItemKey, ItemConfiguration> ItemConfigurationProvider { get; }
        /// <summary>
        /// Container Name
        /// </summary>
        IProvider<ContainerKey, string> ContainerDisplayNameProvider { get; }
        /// <summary>
        /// Root Configuration
        /// </summary>
        IProvider<ServiceConfigurationExtended> CommonRootServiceConfigurationProvider { get; }
        /// <summary>
        /// Database Configuration
        /// </summary>
        IProvider<ContainerKey, DatabaseConfiguration> ContainerDatabaseConfigurationProvider { get; }
        /// <summary>
        /// Common Services Configuration
        /// </summary>
        IProvider<IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> CommonServicesConfigurationProvider { get; }
        /// <summary>
        /// Item Service Configuration
        /// </summary>
        IProvider<ItemKey, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> ItemServicesConfigurationProvider { get; }
        /// <summary>
        /// Container Service Configuration
        /// </summary>
        IProvider<ContainerKey, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> ContainerServicesConfigurationProvider { get; }
    }
}
