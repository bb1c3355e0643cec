// Written from its callers (StartupOptions, SpaWindowsService, ServiceHostProxy, the host configuration's
// unused TryGetItemByFolder) after 172's Program: the start of one instance service,
// `<instanceName> [true|false]`, the instance name being its item's folder in the host configuration.
using System;
using System.ServiceProcess;
using Common.Logging;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common.Core.Properties;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Common.Core.Services.Wrappers;
using Ellavan.Spa.Services.SpaService.Configurations;
using ConfigurationManager = System.Configuration.ConfigurationManager;

namespace Ellavan.Spa.Services.SpaService
{
    internal static class Program
    {
        /// <summary>The name of the service's own section in its .config (inferred from 172's spaServiceHostSettings).</summary>
        private const string SettingsSectionName = "spaServiceSettings";

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        private static void Main(string[] args)
        {
            try
            {
                var startupOptions = StartupOptions.Parse(args);
                Ellavan.Spa.Common.Core.ProductConfigurationHelper.DataPathResolver = RegistryDataPathResolver.CreateInstance();
                using (var cancellationTokenSource = new CancellationTokenSource())
                using (var lockPolicy = HostConfigurationManagerFactory.GetDefaultLockPolicy())
                {
                    var hostConfigurationManager = HostConfigurationManagerFactory.Create(HostConfigurationManagerFactory.GetDefaultFileName(), lockPolicy);
                    var configuration = hostConfigurationManager.TryGetItemByFolder(startupOptions.InstanceName);
                    if (configuration == null)
                    {
                        Log.Error($"Instance '{startupOptions.InstanceName}' is not in the host configuration.");
                        return;
                    }

                    var sectionHandler = (ConfigSectionHandler)ConfigurationManager.GetSection(SettingsSectionName);
                    var collectStatusLogPeriod = TimeSpan.FromMilliseconds(sectionHandler.ErrorsThrottling.ThrottlingInterval);

                    if (!startupOptions.IsConsole)
                        ServiceBase.Run(new ServiceBase[] { new SpaWindowsService(configuration, hostConfigurationManager, collectStatusLogPeriod, cancellationTokenSource) { AutoLog = false } });
                    else
                        RunAsConsole(configuration, hostConfigurationManager, collectStatusLogPeriod, cancellationTokenSource);
                }
            }
            catch (Exception ex)
            {
                Log.Error("The instance service did not start.", ex);
            }
        }

        private static void RunAsConsole(SpaServiceConfiguration configuration, Ellavan.Spa.Common.Core.Configurations.HostConfigurationManager<Ellavan.Spa.Common.Core.Configurations.HostItemKey, SpaServiceConfiguration> hostConfigurationManager, TimeSpan collectStatusLogPeriod, CancellationTokenSource cancellationTokenSource)
        {
            using (var consoleWindow = new ConsoleWindow())
            using (var proxy = new ServiceHostProxy(configuration, hostConfigurationManager, collectStatusLogPeriod, cancellationTokenSource.Token))
            {
                consoleWindow.Open();
                proxy.Open();
                Console.WriteLine(Resources.PressAnyKeyMessage);
                Console.ReadKey();
                cancellationTokenSource.Cancel();
                proxy.Close(TimeSpan.FromSeconds(30));
            }
        }
    }
}
