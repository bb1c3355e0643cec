/*
 * Extends the common usage-statistics arguments with a container collect manager, which the
 * usage-statistics task reaches by downcasting its base arguments; the container id and both
 * configuration providers pass unchanged to the base constructor.
 */
using System;
using Ellavan.O365.Spa.Sit.Collect.Manager;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics;

namespace Ellavan.O365.Spa.Sit.Container.CollectUsageStatistics
{
    class Arguments : Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Arguments
    {
        private readonly IContainerCollectManager _containerCollectManager;

        public Arguments(Guid containerId, IProvider<CommonConfiguration> commonConfigurationProvider,
            IProvider<ContainerConfiguration> containerConfigurationProvider,
            IContainerCollectManager containerCollectManager)
            : base(containerId, commonConfigurationProvider, containerConfigurationProvider)
        {
            // Stored without a null check, so a null manager only surfaces when the task calls it.
            _containerCollectManager = containerCollectManager;
        }

        public IContainerCollectManager ContainerCollectManager
        {
            get { return _containerCollectManager; }
        }
    }
}
