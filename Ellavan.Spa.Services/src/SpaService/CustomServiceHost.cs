/*
 * Service host that takes its settings from a provider type: each CreateParameters call creates a
 * new TConfigurationProvider and asks it for HostParameters for this host type. When those
 * parameters name a service config file, ApplyConfiguration loads the matching service elements
 * from that file and makes sure authorization and debug behaviors are present; otherwise the
 * standard configuration path is used.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Diagnostics;
using Ellavan.Spa.Common.Wcf;
using Ellavan.Spa.Core.Configurations;

namespace Ellavan.Spa.Services.SpaService
{
    class CustomServiceHost<TConfigurationProvider> : CustomServiceHostBase
        where TConfigurationProvider : IServiceParametersProvider, new()
    {
        public CustomServiceHost(Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            Parameters = CreateParameters();
        }

        /// <summary>
        /// ServiceHost runs this from its own constructor, before this class's constructor body has
        /// assigned Parameters, so this method builds a separate parameters object instead of
        /// reading that property.
        /// </summary>
        protected override void ApplyConfiguration()
        {
            var configuration = CreateParameters().Configuration;
            // The file name is read while the lock on the configuration object is held.
            var fileName = Utils.ExecuteWithLock(configuration, () => configuration.ServiceConfigFile);

            if (!string.IsNullOrEmpty(fileName))
            {
                if (Description == null) {
                    throw new InvalidOperationException("ServiceDescription is not found.");
                }

                LoadCfgFile(fileName);
                ApplyAuthorizationBehavior(Description);
                ApplyDebugBehavior(Description);
            }
            else
            {
                base.ApplyConfiguration();
            }
        }

        private void LoadCfgFile(string fileName)
        {
            var helper = new ConfigurationHelper(fileName);
            // Elements are matched by the description's configuration name, or by the full service
            // type name when no configuration name is set.
            helper.GetServiceElements(Description.ConfigurationName ?? Description.ServiceType.FullName).ForEach(LoadConfigurationSection);
        }

        /// <summary>
        /// Returns the existing debug behavior or adds a new default one; ApplyConfiguration
        /// ignores the return value.
        /// </summary>
        private static ServiceDebugBehavior ApplyDebugBehavior(ServiceDescription description)
        {
            var behavior = description.Behaviors.Find<ServiceDebugBehavior>();

            if (behavior != null) {
                return behavior;
            }

            behavior = new ServiceDebugBehavior();
            description.Behaviors.Add(behavior);

            return behavior;
        }

        private static ServiceAuthorizationBehavior ApplyAuthorizationBehavior(ServiceDescription description)
        {
            ServiceAuthorizationBehavior behavior = description.Behaviors.Find<ServiceAuthorizationBehavior>();

            if (behavior == null) {
                behavior = new ServiceAuthorizationBehavior();
                description.Behaviors.Add(behavior);
            }

            return behavior;
        }

        private HostParameters CreateParameters()
        {
            var configProvider = new TConfigurationProvider();
            return configProvider.GetParameters(GetType());
        }
    }
}
