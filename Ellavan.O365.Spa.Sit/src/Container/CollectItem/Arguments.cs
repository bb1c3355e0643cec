/*
 * Extends the shared single-item arguments (container id and item name) with the collect manager
 * and a container configuration provider. The single-item task needs the provider to resolve the
 * item name to a configuration key. Neither dependency is null-checked here.
 */
using System;

using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.CoreConfigurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Data;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Container.CollectItem;
using Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Subtasks;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Spa.Common.Task.CollectorBase;

using Ellavan.O365.Spa.Sit.Collect.Manager;

namespace Ellavan.O365.Spa.Sit.Container.CollectItem
{
    internal class Arguments : Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Arguments
    {
        private readonly IContainerCollectManager _containerCollectManager;
        private readonly IProvider<ContainerConfiguration> _containerConfigurationProvider;

        public Arguments(System.Guid containerId, string itemName, IContainerCollectManager containerCollectManager, IProvider<ContainerConfiguration> containerConfigurationProvider)
            : base(containerId, itemName)
        {
            _containerCollectManager = containerCollectManager;
            _containerConfigurationProvider = containerConfigurationProvider;
        }

        public IContainerCollectManager ContainerCollectManager => _containerCollectManager;

        public IProvider<ContainerConfiguration> ContainerConfigurationProvider => _containerConfigurationProvider;
    }
}
