using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using System;

namespace Ellavan.Spa.Sit.Container.Synchronize
{
   /// <summary>
   /// Arguments for the synchronize task that add the two configuration providers the task reads,
   /// on top of the container id and result handler kept by the base class.
   /// </summary>
   internal class Arguments : Common.Sit.Task.Container.Synchronize.Arguments
   {
      private readonly IProvider<ContainerConfiguration> _containerConfigurationProvider;
      private readonly IProvider<CommonConfiguration> _commonConfigurationProvider;

      /// <summary>
      /// The handler takes (state-in-time enabled, Aic enabled, common configuration, container
      /// configuration).
      /// </summary>
      public Arguments(
         Guid containerId,
         Action<bool, bool, CommonConfiguration, ContainerConfiguration> containerConfigurationRefreshResultHandler,
         IProvider<ContainerConfiguration> providerOfContainerConfig,
         IProvider<CommonConfiguration> providerOfCommonConfig) : base(containerId, containerConfigurationRefreshResultHandler)
      {
         _containerConfigurationProvider = providerOfContainerConfig;
         _commonConfigurationProvider    = providerOfCommonConfig;
      }

      public IProvider<ContainerConfiguration> ContainerConfigurationProvider => _containerConfigurationProvider;

      public IProvider<CommonConfiguration> CommonConfigurationProvider => _commonConfigurationProvider;
   }
}
