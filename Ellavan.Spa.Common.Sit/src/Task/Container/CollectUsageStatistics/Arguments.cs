/*
 * Base arguments for the usage-statistics task. They carry the container id along with providers
 * for the common configuration and the per-container configuration, so the values are read when
 * the task runs rather than when the arguments are built.
 */
using System;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics
{
    internal abstract class Arguments : ContainerTaskArguments
    {
        readonly IProvider<CommonConfiguration> commonConfigurationProvider;
        readonly IProvider<ContainerConfiguration> containerConfigurationProvider;

        protected Arguments(Guid containerId, IProvider<CommonConfiguration> commonConfigurationProvider, IProvider<ContainerConfiguration> containerConfigurationProvider)
            : base(containerId)
        {
            // Each provider is checked for null in the constructor, so a missing dependency fails
            // at construction and the error names the parameter.
            this.commonConfigurationProvider = Throw.IfNullElseReturn(commonConfigurationProvider, nameof(commonConfigurationProvider));
            this.containerConfigurationProvider = Throw.IfNullElseReturn(containerConfigurationProvider, nameof(containerConfigurationProvider));
        }

        public IProvider<CommonConfiguration> CommonConfigurationProvider =>
            commonConfigurationProvider;

        public IProvider<ContainerConfiguration> ContainerConfigurationProvider =>
            containerConfigurationProvider;
    }
}
