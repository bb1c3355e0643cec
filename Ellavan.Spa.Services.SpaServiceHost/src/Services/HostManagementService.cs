/*
 * Hosts the HostManagement service in WCF, reading endpoint and behavior settings from a named
 * config file beside the running assembly instead of the process's default config. Each host
 * carries a HostManagementParams object, which operations read back through the static GetParams
 * lookup on their OperationContext.
 */
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Wcf;
using Ellavan.Spa.Services.SpaServiceHost.HostManagement;

namespace Ellavan.Spa.Services.SpaServiceHost.Services
{
	internal class HostManagementService : System.ServiceModel.ServiceHost
	{
		/// <summary>
		/// The base constructor applies configuration before this assignment runs, so Params is
		/// still null inside ApplyConfiguration.
		/// </summary>
		public HostManagementService(HostManagementParams param) : base(typeof(HostManagement.HostManagement))
		{
			Params = param;
		}

		private const string ConfigFile = "SpaServicesHost.exe.config";

		protected override void ApplyConfiguration()
		{
			var configFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ConfigFile);
			LoadConfiguration(configFile);
			AddServiceAuthorizationBehavior(Description);
			AddServiceDebugBehavior(Description);
		}

		protected HostManagementParams Params { get; set; }

		public static HostManagementParams GetParams(OperationContext context)
		{
			var host = GetHost(context);
			return host?.Params;
		}

		private static HostManagementService GetHost(OperationContext context)
		{
			// Yields null when there is no context or the operation runs under a different host
			// type.
			return context?.Host as HostManagementService;
		}

		private void LoadConfiguration(string configFile)
		{
			var configHelper = new ConfigurationHelper(configFile);
			// Service elements are matched by the description's configuration name, falling back
			// to the service type's full name when none is set.
			configHelper.GetServiceElements(Description.ConfigurationName ?? Description.ServiceType.FullName).ForEach(LoadConfigurationSection);
		}

		private static ServiceDebugBehavior AddServiceDebugBehavior(ServiceDescription description)
		{
			var behavior = description.Behaviors.Find<ServiceDebugBehavior>();
			if (behavior != null)
				return behavior;
			behavior = new ServiceDebugBehavior();
			description.Behaviors.Add(behavior);
			return behavior;
		}

		private static ServiceAuthorizationBehavior AddServiceAuthorizationBehavior(ServiceDescription description)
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
