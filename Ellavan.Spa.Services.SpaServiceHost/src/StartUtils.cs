/*
 * Reads the "spaServiceHostSettings" configuration section and builds the objects the service host
 * needs at startup. Init must run before anything that uses the data path resolver. It installs a
 * registry-based resolver in ProductConfigurationHelper, then uses it to publish the logs folder
 * as the LogsPath environment variable and to log the base paths. The other methods turn the
 * throttling and ping settings into objects, create event log writer factories, and open the host
 * configuration file, creating it if needed.
 */
using System;
using System.Configuration;
using Common.Logging;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.SpaServiceHost.Configurations;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using ProductConfigurationHelper = Ellavan.Spa.Common.Core.ProductConfigurationHelper;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    internal static class StartUtils
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        #region Public Methods

        public static void Init()
        {
            // This must come first, because SetDataPath and PrintStartUpInfo both read
            // ProductConfigurationHelper.DataPathResolver.
            InitializeProductConfigurationHelper();
            SetDataPath();
            PrintStartUpInfo();
        }

        public static TimeSpan GetErrorsThrotlingInterval()
        {
            // GetSection returns null when the section is not declared, so a missing section fails
            // on the next line rather than here.
            var sectionHandler = (ConfigSectionHandler)ConfigurationManager.GetSection("spaServiceHostSettings");
            // The configured value is read as milliseconds, so a setting of 60000 becomes
            // 00:01:00.
            var errorsThrottlingInterval = TimeSpan.FromMilliseconds(sectionHandler.ErrorsThrottling.ThrottlingInterval);

            Logger.Info($"ErrorsThrottlingInterval = {errorsThrottlingInterval}");

            return errorsThrottlingInterval;
        }

        public static ICreationPolicy<IEventLogWriter> GetEventLogFactory(TimeSpan errorsLogThrottlingInterval)
        {
            // This fixed count is passed to the throttling factory together with the configured
            // interval.
            const long errorsAllowedNumberByOneInterval = 2010;
            return new ThrottlingEventLogWriterFactory(errorsLogThrottlingInterval, errorsAllowedNumberByOneInterval, ProductInfo.Get());
        }

        public static ICreationPolicy<IEventLogWriter> GetSitEventLogFactory()
        {
            // Unlike GetEventLogFactory, this factory is built without any interval or count.
            return new EventLogWriterFactory(ProductInfo.Get());
        }

        public static IServicePingConfiguration GetTaskServicePingConfiguration()
        {
            var sectionHandler = (ConfigSectionHandler)ConfigurationManager.GetSection("spaServiceHostSettings");

            // Attempts and AttemptInterval are copied unchanged into Attempts and SleepTimeout of
            // the returned configuration.
            int attempts = sectionHandler.TaskServicePing.Attempts;
            int interval = sectionHandler.TaskServicePing.AttemptInterval;

            Logger.Info(string.Format("TaskServicePing configuration - Attempts: '{0}', AttempInterval: '{1}'", attempts, interval));

            var taskServicePingConfiguration = new ServicePingConfiguration()
            {
                Attempts = attempts,
                SleepTimeout = interval
            };

            return taskServicePingConfiguration;
        }

        public static HostConfigurationManager<HostItemKey, SpaServiceConfiguration> GetHostConfigurationManager(ILockPolicy lockPolicy)
        {
            var configFileName = HostConfigurationManagerFactory.GetDefaultFileName();
            var hostConfigurationManager = HostConfigurationManagerFactory.Create(configFileName, lockPolicy);

            // Create is called only when the default file is absent, so an existing host
            // configuration file is kept as it is.
            if (!System.IO.File.Exists(configFileName))
            {
                hostConfigurationManager.Create();
            }

            return hostConfigurationManager;
        }
        #endregion

        #region Private Methods

        private static void InitializeProductConfigurationHelper()
        {
            ProductConfigurationHelper.DataPathResolver = RegistryDataPathResolver.CreateInstance();
        }

        private static void SetDataPath()
        {
            // The path passed to the resolver is the Logs folder name joined by a backslash with
            // the product's FolderName, so each product writes logs to its own subfolder.
            var logsPath = ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs + "\\" + ProductInfo.Get().FolderName);
            Environment.SetEnvironmentVariable("LogsPath", logsPath);
        }

        private static void PrintStartUpInfo()
        {
            // Any failure while resolving paths here is logged at Info level and does not stop
            // startup.
            try
            {
                Logger.Info("Base data path: [" + ProductConfigurationHelper.DataPathResolver.GetBaseDataPath() + "]");
                Logger.Info(WellKnownDataPath.Logs + " data path: [" + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs) + "]");
                Logger.Info(WellKnownDataPath.ShortTerm + " data path: [" + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm) + "]");
            }
            catch (Exception ex)
            {
                Logger.Info(string.Format("{0}{1}{2}", "Failed to print start up information:", Environment.NewLine, ex));
            }
        }
        #endregion
    }
}
