/*
 * Carries what the remote-storage cleanup task needs for one container: the container id, kept by
 * the base class, plus providers for the common configuration and for the container's session
 * catalog, which the task reads when it runs.
 */
using System;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage
{
    internal class Arguments : ContainerTaskArguments
    {
        readonly IProvider<CommonConfiguration> configurationProvider;
        readonly IProvider<IContainerSessions> containerSessionsProvider;

        public Arguments(Guid containerId, IProvider<CommonConfiguration> configurationProvider, IProvider<IContainerSessions> containerSessionsProvider)
            : base(containerId)
        {
            // A null provider fails here in the constructor and the error names the parameter, so
            // the task never starts with a missing dependency.
            this.configurationProvider = Throw.IfNullElseReturn(configurationProvider, nameof(configurationProvider));
            this.containerSessionsProvider = Throw.IfNullElseReturn(containerSessionsProvider, nameof(containerSessionsProvider));
        }

        public IProvider<CommonConfiguration> ConfigurationProvider => configurationProvider;
        public IProvider<IContainerSessions> ContainerSessionsProvider => containerSessionsProvider;
    }
}
