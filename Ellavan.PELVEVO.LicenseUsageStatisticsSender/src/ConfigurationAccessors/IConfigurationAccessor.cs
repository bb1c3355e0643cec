namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors
{
    /// <summary>
    /// Provides a read/write access to a storage that holds configuration data.
    /// Type of data storage can be different (file system, database, etc.) and
    /// can be changed depending of the environment.
    /// </summary>
    internal interface IConfigurationAccessor
    {
        /// <summary>
        /// Gets a value from configuration store for specified key.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="key">Key for 'configuration value -> value' pair.</param>
        /// <param name="value">Configuration value if specified key exist or NULL.</param>
        /// <returns>TRUE if value read successfully, otherwise - FALSE.</returns>
        bool TryGetValue<T>(string key, out T value);

        /// <summary>
        /// Saves values to configuration store for specified key.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="key">Key for 'configuration value -> value' pair.</param>
        /// <param name="value">Configuration value if specified key.</param>
        void SetValue<T>(string key, T value);

        /// <summary>
        /// Deletes a value from configuration store.
        /// </summary>
        /// <param name="key">Key for 'configuration value -> value' pair.</param>
        void DeleteValue(string key);
    }
}
