/*
 * Supplies the set of excluded event IDs for one host item, read from the product's
 * managed-objects configuration. Get looks up the item's instance configuration and returns an
 * empty set when there is none or it is not configured. Otherwise it returns the excluded IDs from
 * a managed-object configuration that is loaded once and kept in a field.
 */
using System.Collections.Generic;
using Common.Logging;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    internal class StateInTimeItemLogEventFilterProvider : IProvider<ICollection<int>>
    {
        private readonly HostItemKey m_hostItemKey;
        private readonly IProductInfo m_product;
        private readonly IContextProvider<HostItemKey, InstanceConfiguration> m_instanceConfigurationProvider;
        private readonly ILockPolicy m_lockPolicy;

        /// <summary>
        /// Cached managed-object configuration; it stays null until the first Get call that finds a
        /// configured instance.
        /// </summary>
        private IManagedObjectConfiguration m_managedObjectConfiguration;

        public StateInTimeItemLogEventFilterProvider(
            HostItemKey hostItemKey, IProductInfo product, IContextProvider<HostItemKey, InstanceConfiguration> instanceConfigurationProvider, ILockPolicy lockPolicy)
        {
            m_hostItemKey = hostItemKey;
            m_product = product;
            m_instanceConfigurationProvider = instanceConfigurationProvider;
            m_lockPolicy = lockPolicy;
        }

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        public ICollection<int> Get()
        {
            Log.Debug($"Loading configuration for {m_hostItemKey}...");

            var instanceConfiguration = m_instanceConfigurationProvider.Get(m_hostItemKey);
            // A missing or unconfigured instance yields a new empty set, so every filter check
            // built on this provider then reports nothing as excluded.
            if (instanceConfiguration == null)
            {
                return new HashSet<int>();
            }

            if (!instanceConfiguration.Configured)
            {
                return new HashSet<int>();
            }

            var managedObjectConfiguration = GetManagedObjectsConfiguration(instanceConfiguration);
            return managedObjectConfiguration.ExcludedEventLogIds;
        }

        private IManagedObjectConfiguration GetManagedObjectsConfiguration(InstanceConfiguration instanceConfiguration)
        {
            // Loaded only on first use, with the path taken from the product info and the lock
            // policy passed to the configuration manager; later calls return the cached object
            // even if a different instance configuration is passed in.
            if (m_managedObjectConfiguration == null)
            {
                var configurationManager = new ConfigurationManager(GetPathToManagedObjects());
                m_managedObjectConfiguration = configurationManager.GetManagedObjectConfigurationOmits(instanceConfiguration, m_lockPolicy);
            }

            return m_managedObjectConfiguration;
        }

        private string GetPathToManagedObjects() => ProductConfigurationHelper.GetManagedObjectsConfigurationPath(m_product);
    }
}
