using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Configuration
{
    /// <summary>
    /// Values used wherever configuration leaves a setting out, one set per level: common,
    /// container and item.
    /// </summary>
    public interface IConfigurationDefaults
    {
        #region Properties

        ContainerConfiguration ContainerConfiguration { get; }
        ItemConfiguration ItemConfiguration { get; }
        DatabaseConfiguration DatabaseConfiguration { get; }
        CommonConfiguration CommonConfiguration { get; }
        /// <summary>
        /// Root service pairs a service name with its configuration; the dictionaries below hold
        /// the named services of each level.
        /// </summary>
        KeyValuePair<string, ServiceConfigurationExtended> CommonRootServiceConfiguration { get; }
        KeyValuePair<string, ServiceConfigurationExtended> ContainerRootServiceConfiguration { get; }
        KeyValuePair<string, ServiceConfigurationExtended> ItemRootServiceConfiguration { get; }
        IReadOnlyDictionary<string, ServiceConfigurationExtended> CommonServicesConfiguration { get; }
        IReadOnlyDictionary<string, ServiceConfigurationExtended> ContainerServiceConfiguration { get; }
        IReadOnlyDictionary<string, ServiceConfigurationExtended> ItemServicesConfiguration { get; }
        #endregion
    }
}
