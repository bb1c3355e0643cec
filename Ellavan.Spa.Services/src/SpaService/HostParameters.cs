/*
 * Immutable bundle of the services a host shares with its operations: the managed object
 * configuration, the background task manager, the SitInstanceManager, and factories for event
 * processors, health data providers, console configuration and statistics collectors.
 */
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.SitUsageReporting;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;
using Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager;
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Core.Auth;
using Ellavan.Spa.Sit.CollectUsageStatistics;
using Ellavan.Spa.Sit.UploadFile;

namespace Ellavan.Spa.Services.SpaService
{
    internal class HostParameters
    {
        /// <summary>
        /// Arguments are stored as passed, without null checks; the health data provider and
        /// console configuration are held as creation policies rather than as ready instances.
        /// </summary>
        public HostParameters(
            IManagedObjectConfiguration configuration,
            ICreationPolicy<IEventProcessor<Event>> factory,
            IBackgroundTaskManager taskManager,
            ICreationPolicy<IHealthDataProvider> healthDataProvider,
            ICreationPolicy<IConsoleConfiguration> consoleConfigurationFactory,
            SitInstanceManager sitInstanceManager,
            IContextCreationPolicy<IStatisticsCollector, Guid> statisticsCollectorFactory)
        {
            Configuration = configuration;
            EventProcessorFactory = factory;
            TaskManager = taskManager;
            HealthDataProvider = healthDataProvider;
            ConsoleConfiguration = consoleConfigurationFactory;
            SitInstanceManager = sitInstanceManager;
            StatisticsCollectorFactory = statisticsCollectorFactory;
        }

        /// <summary>
        /// The setters are private and only the constructor assigns them, so these references never
        /// change after construction, though the objects they point to may change.
        /// </summary>
        public IManagedObjectConfiguration Configuration { get; private set; }
        public ICreationPolicy<IEventProcessor<Event>> EventProcessorFactory { get; private set; }
        public IBackgroundTaskManager TaskManager { get; private set; }
        public ICreationPolicy<IHealthDataProvider> HealthDataProvider{ get; private set; }
        public ICreationPolicy<IConsoleConfiguration> ConsoleConfiguration{ get; private set; }
        public SitInstanceManager SitInstanceManager { get; private set; }
        public IContextCreationPolicy<IStatisticsCollector, Guid> StatisticsCollectorFactory { get; private set; }
    }
}
