/*
 * Assembles the configuration provider chain for one container. The common, container and item
 * default patterns and the extraction parameters feed a ConfigurationExtractor, which is wrapped
 * in turn by a provider, a per-container cache, a thread-safety layer and an initialization-event
 * decorator. The outermost object is returned as a nodes holder. GetConfigurationProvider later
 * casts that same object back to a provider, so it expects holders built here.
 */
using Common.Logging;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Infrastructure;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.External;
using Ellavan.Spa.Common.Sit.Config.Extractor;
using Ellavan.Spa.Common.Sit.Config.Provider;
using System;

namespace Ellavan.O365.Spa.Sit.Config
{
    public class ConfigurationProviderFactory
    {
        public static IConfigurationNodesHolder GetConfigurationNodesHolder(
            ILog logger,
            Guid containerId,
            ILockPolicy updateNodesLockPolicy,
            IContextCreationPolicy<IExternalSettings, IManagedObjectNode, HostItemKey, IExternalSettings> itemExternalSettingsFactory)
        {

            // Each Pattern property returns a shared static instance, so all providers built here
            // start from the same default objects.
            CommonConfiguration defaultCommonConfigurationPattern = CommonConfigurationDefaults.Pattern;
            ContainerConfiguration defaultContainerConfigurationPattern = ContainerConfigurationDefaults.Pattern;
            ItemConfiguration defaultItemConfigurationPattern = ItemConfigurationDefaults.Pattern;
            IConfigurationExtractorParameters parameters = new ConfigurationExtractorParameters();

            IContextCreationPolicy<IExternalSettings, IManagedObjectNode, HostItemKey, IExternalSettings> externalSettingsFactory = itemExternalSettingsFactory;

            ConfigurationProvider provider = new ConfigurationProvider(
                new ConfigurationExtractor(
                    defaultCommonConfigurationPattern,
                    defaultContainerConfigurationPattern,
                    defaultItemConfigurationPattern,
                    parameters,
                    externalSettingsFactory,
                    -1));

            // One lock policy object guards refreshing the common configuration, refreshing the
            // container and disposal, so these three operations share it.
            ConfigurationProviderInitializationEventDecorator configurationProvider =
                new ConfigurationProviderInitializationEventDecorator(
                    new ConfigurationProviderThreadSafe(
                        new ConfigurationProviderCache(
                            provider,
                            logger,
                            containerId
                        )
                    )
                    {
                        RefreshCommonConfigurationLockPolicy = updateNodesLockPolicy,
                        RefreshContainerLockPolicy = updateNodesLockPolicy,
                        DisposeLockPolicy = updateNodesLockPolicy
                    }
                );

            return configurationProvider;
        }
        internal static IConfigurationProvider GetConfigurationProvider(IConfigurationNodesHolder nodesHolder)
        {
            // The cast throws InvalidCastException when the holder does not implement
            // IConfigurationProvider.
            return (IConfigurationProvider)nodesHolder;
        }
    }
}
