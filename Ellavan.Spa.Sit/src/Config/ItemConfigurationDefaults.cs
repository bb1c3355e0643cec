/*
 * Holds the default item configuration used by the provider factory as the item pattern for the
 * extractor. The static constructor builds the resolve, collect and proxy settings once and
 * combines them into one ItemConfiguration. Pattern returns that same instance on every call.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations.Data;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Sit.Config
{
    static class ItemConfigurationDefaults
    {
        static readonly ItemConfiguration m_itemConfiguration;

        static ItemConfigurationDefaults()
        {
            // The last three slots take ConfigurationParameterNotSupported.Int32 instead of
            // numbers.
            var resolveAdSettings = new ResolveAdSettings(true, 2,
                                    1000, 1000, ConfigurationParameterNotSupported.Int32, ConfigurationParameterNotSupported.Int32, ConfigurationParameterNotSupported.Int32);
            var collectSettings = new ItemCollectSettings(2, true, false, 2000, ConfigurationParameterNotSupported.SiteCollectionType, null);
            var proxySettings = new ProxySettings(60, 5, 10);
            // The interval argument is TimeSpan.Zero, and the last three arguments are null.
            m_itemConfiguration = new ItemConfiguration(true,
                null,
                null,
                TimeSpan.Zero,
                resolveAdSettings,
                collectSettings,
                proxySettings,
                null,
                null,
                null);
        }

        public static ItemConfiguration Pattern
        {
            get { return m_itemConfiguration; }
        }
    }
}
