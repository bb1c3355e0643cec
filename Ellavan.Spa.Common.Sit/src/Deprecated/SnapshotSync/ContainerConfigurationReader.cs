namespace Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ellavan.Spa.Common.Sit.Deprecated.Configuration;
    using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;
    using Ellavan.Spa.Common.Sit.Deprecated.Helpers;

    /// <summary>
    /// Reads audited system configuration.
    /// </summary>
    public class ContainerConfigurationReader
    {
        private readonly IConfigurationProvider configurationProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerConfigurationReader"/> class.
        /// </summary>
        /// <param name="configurationProvider">Storage for audited system configuration.</param>
        public ContainerConfigurationReader(IConfigurationProvider configurationProvider)
        {
            // A null provider is refused here, so Read can call it without checking.
            if (configurationProvider == null)
                throw new ArgumentNullException(General.addStr("_^:XK }W-X!::GVFDJ!QY7Doati"));
            this.configurationProvider = configurationProvider;
        }

        /// <summary>
        /// Reads configuration.
        /// </summary>
        /// <param name="auditedSystem">Id of discovered data source.</param>
        /// <returns>List of audited system configurations.</returns>
        public IEnumerable<IContainerConfiguration> Read(Guid auditedSystem)
        {
            // Only configurations that pass the state-in-time filter are returned; the result is
            // deferred LINQ, so the provider is queried and filtered again on each enumeration.
            return this.getConfigurations(auditedSystem).Where(FactoriesAndHelpers.IsStateInTimeShouldBeProcessed);
        }

        private IEnumerable<IContainerConfiguration> getConfigurations(Guid auditedSystem)
        {
            // The audited system id is not used; the provider returns every configuration it
            // holds.
            return this.configurationProvider.GetConfiguration();
        }
    }
}
