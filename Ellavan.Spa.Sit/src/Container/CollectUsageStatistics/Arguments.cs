/*
 * Adds a statistics manager to the shared collect-usage-statistics task arguments. The base
 * constructor keeps the container id and both configuration providers. The container task casts
 * its base-typed argument back to this class to reach the manager.
 */
using System;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics;
using Ellavan.Spa.Sit.CollectUsageStatistics;

namespace Ellavan.Spa.Sit.Container.CollectUsageStatistics
{
    internal class Arguments : Common.Sit.Task.Container.CollectUsageStatistics.Arguments
    {
        private readonly ICollectStatisticsManager _collectStatisticsManager;
        
        public Arguments(
            Guid containerId,
            IProvider<CommonConfiguration> commonConfigurationProvider,
            IProvider<ContainerConfiguration> containerConfigurationProvider,
            ICollectStatisticsManager collectStatisticsManager)
            : base(containerId, commonConfigurationProvider, containerConfigurationProvider)
        {
            _collectStatisticsManager = collectStatisticsManager;
        }

        /// <summary>
        /// The reference is set once in the constructor and only exposed for reading. The task uses
        /// it to call UpdateConfiguration and then CollectStatistics.
        /// </summary>
        public ICollectStatisticsManager CollectStatisticsManager => _collectStatisticsManager;
    }
}
