/*
 * Carries what the local synchronize task needs beyond the common arguments: providers for the
 * container and common configurations, which that task reads with TryGet before reporting through
 * the handler.
 */
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using System;

namespace Ellavan.Spa.Sit.Container.Synchronize
{
   internal class Arguments : Common.Sit.Task.Container.Synchronize.Arguments
   {
      private readonly IProvider<ContainerConfiguration> _containerConfigurationProvider;
      private readonly IProvider<CommonConfiguration> _commonConfigurationProvider;

      /// <summary>
      /// The container id and handler go to the base class; the two providers are kept as given,
      /// with no null check.
      /// </summary>
      public Arguments(
         Guid container,
         Action<bool, bool, CommonConfiguration, ContainerConfiguration> configurationHandler,
         IProvider<ContainerConfiguration> containerConfigurationProvider,
         IProvider<CommonConfiguration> commonConfigurationProvider) : base(container, configurationHandler)
      {
         _containerConfigurationProvider = containerConfigurationProvider;
         _commonConfigurationProvider    = commonConfigurationProvider;
      }

      public IProvider<ContainerConfiguration> ContainerConfigurationProvider => _containerConfigurationProvider;

      public IProvider<CommonConfiguration> CommonConfigurationProvider => _commonConfigurationProvider;
   }
}
