/*
 * Carries the inputs for the AIC-clearing container task: the id of the single container to
 * process and a provider that yields the configuration of every container, keyed by container id.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.O365.Spa.Sit.Container.ClearAic
{
    internal class Arguments : TaskArguments
    {
        public Arguments(Guid containerId, IProvider<Dictionary<Guid, ContainerConfiguration>> containerConfigurationProvider)
        {
            ContainerId = containerId;
            ContainerConfigurationProvider = containerConfigurationProvider;
        }
        public Guid ContainerId { get; set; }
        public IProvider<Dictionary<Guid, ContainerConfiguration>> ContainerConfigurationProvider { get; set; }
    }
}
