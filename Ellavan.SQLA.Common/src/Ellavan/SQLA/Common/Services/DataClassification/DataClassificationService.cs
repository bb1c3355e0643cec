/*
 * Hosts a singleton service instance whose configuration comes from a file path given by
 * ServiceConfigurationFactory. ServiceHost calls the overridden ApplyConfiguration while it
 * initialises its description. That override loads the matching service elements from the file,
 * then makes sure an authorization behaviour and a debug behaviour are present.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using Ellavan.SQLA.Common.Services.Interfaces;
using Ellavan.SQLA.Common.Services.Common;

namespace Ellavan.SQLA.Common.Services.DataClassification
{
    public class DataClassificationService : ServiceHost
    {
        public DataClassificationService(object singletonInstance, params System.Uri[] baseAddresses)
            : base(singletonInstance, baseAddresses)
        {
        }

        protected override void ApplyConfiguration()
        {
            // The file is loaded before the two Initialize calls so that their Find checks see
            // behaviours declared there; default behaviours are added only for types still
            // missing.
            var configPath = ServiceConfigurationFactory.GetPath();
            ApplyConfiguration(configPath);
            InitializeBehavior(this.Description);
            InitializeDebug(this.Description);
        }

        private void ApplyConfiguration(string configPath)
        {
            // Service elements are matched by ConfigurationName, or by the service type's full
            // name when ConfigurationName is null; each matching element is loaded in turn.
            foreach (var serviceElement in new ConfigurationHelper(configPath).GetServiceElements(this.Description.ConfigurationName ?? this.Description.ServiceType.FullName))
            {
                this.LoadConfigurationSection(serviceElement);
            }
        }

        /// <summary>
        /// Reuses a debug behaviour that configuration already added, otherwise adds one with
        /// default settings; InitializeBehavior follows the same pattern for authorization.
        /// </summary>
        private static ServiceDebugBehavior InitializeDebug(ServiceDescription description)
        {
            var debug = description.Behaviors.Find<ServiceDebugBehavior>();
            if (debug != null)
                return debug;

            debug = new ServiceDebugBehavior();
            description.Behaviors.Add(debug);
            return debug;
        }

        private static ServiceAuthorizationBehavior InitializeBehavior(ServiceDescription description)
        {
            var behavior = description.Behaviors.Find<ServiceAuthorizationBehavior>();
            if (behavior == null)
            {
                behavior = new ServiceAuthorizationBehavior();
                description.Behaviors.Add(behavior);
            }
            return behavior;
        }
    }
}
