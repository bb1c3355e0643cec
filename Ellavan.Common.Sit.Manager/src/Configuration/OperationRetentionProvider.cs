/*
 * Works out how many errors an operation keeps. It sends each key to the handler for its concrete
 * key type, reads the retention count from live configuration, and, when that read throws, uses
 * the default configuration entry whose key equals the operation name.
 */
using System;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using System.Linq;

namespace Ellavan.Common.Sit.Manager.Configuration
{
  internal class OperationRetentionProvider : IProvider<OperationKey, int>
  {
    private readonly IConfigurationProvider _configurationProvider;
    private readonly IConfigurationDefaults _configurationDefaults;

    public OperationRetentionProvider(IConfigurationProvider configurationProvider, IConfigurationDefaults configurationDefaults)
    {
      if (configurationProvider == null) throw new ArgumentNullException(nameof(configurationProvider));
      if (configurationDefaults == null) throw new ArgumentNullException(nameof(configurationDefaults));

      _configurationProvider = configurationProvider;
      _configurationDefaults = configurationDefaults;
    }

    /// <summary>
    /// Each concrete key type is tried before the null check, because a null key fails all three
    /// `as` casts. Any other key subclass ends in an ArgumentException naming its runtime type.
    /// </summary>
    public int Get(OperationKey key)
    {
      var commonOperationKey = key as CommonOperationKey;
      if (commonOperationKey != null)
        return Get(commonOperationKey);

      var containerOperationKey = key as ContainerOperationKey;
      if (containerOperationKey != null)
        return Get(containerOperationKey);

      var itemOperationKey = key as ItemOperationKey;
      if (itemOperationKey != null)
        return Get(itemOperationKey);

      if (key == null)
        throw new ArgumentNullException(nameof(key));

      throw new ArgumentException($"Unknown key type '{key.GetType()}'", nameof(key));
    }

    private int Get(CommonOperationKey key)
    {
      try
      {
        // Any exception on this chain sends control to the defaults, whatever its cause. If no
        // default entry matches the operation name, First throws InvalidOperationException, and
        // nothing here catches it.
        return _configurationProvider.CommonServicesConfigurationProvider
          .Get()[key]
          .ErrorHandlingConfiguration.RetentionCount;
      }
      catch (Exception)
      {
        return _configurationDefaults
          .CommonServicesConfiguration.First(kvp => kvp.Key.Equals(key.OperationName))
          .Value
          .ErrorHandlingConfiguration.RetentionCount;
      }
    }

    private int Get(ContainerOperationKey key)
    {
      try
      {
        // The live configuration is fetched per container, so retention can differ between
        // containers and is then indexed by the full operation key.
        return _configurationProvider.ContainerServicesConfigurationProvider
          .Get(key.ContainerKey)[key]
          .ErrorHandlingConfiguration.RetentionCount;
      }
      catch (Exception)
      {
        return _configurationDefaults
            .ContainerServiceConfiguration.First(kvp => kvp.Key.Equals(key.OperationName))
            .Value
            .ErrorHandlingConfiguration.RetentionCount;
      }
    }

    private int Get(ItemOperationKey key)
    {
      try
      {
        // Same as the container case, but the configuration is looked up per ItemKey. The catch
        // below falls back to the item-service defaults.
        return _configurationProvider.ItemServicesConfigurationProvider
          .Get(key.ItemKey)[key]
          .ErrorHandlingConfiguration.RetentionCount;
      }
      catch (Exception)
      {
        return _configurationDefaults
            .ItemServicesConfiguration.First(kvp => kvp.Key.Equals(key.OperationName))
            .Value.ErrorHandlingConfiguration.RetentionCount;
      }
    }
  }
}
