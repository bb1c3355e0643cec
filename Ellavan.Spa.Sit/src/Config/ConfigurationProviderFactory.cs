/*
 * Builds the layered configuration provider for this assembly. An extractor is made from the
 * common, container and item default patterns plus the extractor parameters. It is then wrapped in
 * a plain provider, a cache, a thread-safe wrapper and finally an initialization-event decorator,
 * which is returned as the nodes holder. GetConfigurationProvider turns that holder back into a
 * provider with a cast.
 */
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.Extractor;
using Ellavan.Spa.Common.Sit.Config.External;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Core.Common.Configurations.Nodes;

namespace Ellavan.Spa.Sit.Config
{
    public class ConfigurationProviderFactory
    {
        public static IConfigurationNodesHolder GetConfigurationNodesHolder(ILog logger, ILockPolicy updateNodesLockPolicy)
        {
            var configurationExtractor = new ConfigurationExtractor(CommonConfigurationDefaults.Pattern,
                                                                    ContainerConfigurationDefaults.Pattern,
                                                                    ItemConfigurationDefaults.Pattern, new ConfigurationExtractorParameters());
            // 143's ConfigurationProviderCache has lost its public (provider, log) constructor; its
            // private one is the same with no single container to trace (logPass false). It is
            // reached here until 143 gets that constructor back.
            var configurationCommonSettingsProvider = (ConfigurationProviderCache)System.Activator.CreateInstance(
                typeof(ConfigurationProviderCache),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                new object[] { new ConfigurationProvider(configurationExtractor), logger, false, System.Guid.Empty }, null);

            // The cache above is built by Activator.CreateInstance with NonPublic binding, which
            // picks a constructor matching the four argument types (provider, logger, bool, Guid)
            // at run time, so a change to that signature throws MissingMethodException here
            // instead of failing to compile. One lock policy instance guards common refresh,
            // container refresh and dispose.
            var configurationProvider = new ConfigurationProviderThreadSafe(configurationCommonSettingsProvider)
            {
                RefreshCommonConfigurationLockPolicy = updateNodesLockPolicy,
                RefreshContainerLockPolicy = updateNodesLockPolicy,
                DisposeLockPolicy = updateNodesLockPolicy
            };

            return new ConfigurationProviderInitializationEventDecorator(configurationProvider);
        }

        internal static IConfigurationProvider GetConfigurationProvider(IConfigurationNodesHolder configurationNodesHolder)
        {
            var provider = configurationNodesHolder;
            // A direct cast, so a null holder comes back as null, and a holder that does not
            // implement IConfigurationProvider throws InvalidCastException.
            return (IConfigurationProvider)provider;
        }
    }
}
