/*
 * Abstract base for the synchronize task's arguments; it adds to the container id a handler that
 * takes two flags plus the common and container configurations.
 */
using System;

using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Common.Sit.Task.Container.Synchronize
{
    internal abstract class Arguments : ContainerTaskArguments
    {
        public Action<bool, bool, CommonConfiguration, ContainerConfiguration> ContainerConfigurationRefreshResultHandler => this.containerConfigurationRefreshResultHandler;

        #region Constructor

        public Arguments(
            Guid containerId
            ,Action<bool, bool, CommonConfiguration, ContainerConfiguration> containerConfigurationRefreshResultHandler
        ) : base(containerId)
        {
            // The handler passes through Throw.IfNullElseReturn, with a message marking a null
            // handler as uninitialized, before it is stored.
            this.containerConfigurationRefreshResultHandler = Throw.IfNullElseReturn(containerConfigurationRefreshResultHandler, S._ ("ContainerConfigurationRefreshResult handler is not initialized"));
        }
        #endregion

        #region Fields

        readonly Action<bool, bool, CommonConfiguration, ContainerConfiguration> containerConfigurationRefreshResultHandler;

        #endregion
    }
}
