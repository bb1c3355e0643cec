 /*
  * Extends the common Synchronize.Arguments with the status, license, configuration and session
  * providers that this project's Synchronize task hands to Synchronizer. The container id and the
  * refresh-result callback go to the base class; the rest are stored as given and exposed through
  * read-only properties.
  */
 using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage;
using System;


namespace Ellavan.O365.Spa.Sit.Container.Synchronize
{
   internal class Arguments : Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Arguments
   {
      private readonly ICommonStatus commonStatus;
      private readonly ILicenseManager licenseManager;
      private readonly IConfigurationProvider configurationProvider;
      private readonly IProvider<ContainerConfiguration> containerConfigurationProvider;
      /// <summary>
      /// Synchronizer refreshes this provider second, and only after the configuration refresh
      /// succeeds for this container.
      /// </summary>
      private readonly IRefreshableProvider<ICollectorSessions> remoteSessionsProvider;
      /// <summary>
      /// Synchronizer refreshes this provider before the remote one, under the same condition.
      /// </summary>
      private readonly IRefreshableProvider<ICollectorSessionsExtended> localSessionsProvider;


      #region Constructor

      /// <summary>
      /// The callback gets the state-in-time flag, the AIC flag, the common configuration and the
      /// container configuration. Synchronizer calls it with false, false, null and null when
      /// either configuration could not be obtained.
      /// </summary>
      public Arguments(Guid currentContainerId,
                       Action<bool,                             //isStateInTimeEnabled
                              bool,                             //isAicEnabled
                              CommonConfiguration,              //commonConfiguration
                              ContainerConfiguration            //containerConfiguration
                              > containerConfigurationRefreshResultHandler,
                       ICommonStatus commonStatus,
                       ILicenseManager licenseManager,
                       IConfigurationProvider configurationProvider,
                       IProvider<ContainerConfiguration> containerConfigurationProvider,
                       IRefreshableProvider<ICollectorSessions> remoteSessionsProvider,
                       IRefreshableProvider<ICollectorSessionsExtended> localSessionsProvider)
         : base(currentContainerId,
                containerConfigurationRefreshResultHandler)
      {
         this.commonStatus = commonStatus;
         this.configurationProvider = configurationProvider;
         this.containerConfigurationProvider = containerConfigurationProvider;
         this.remoteSessionsProvider = remoteSessionsProvider;
         this.localSessionsProvider = localSessionsProvider;
         this.licenseManager = licenseManager;
      }

      #endregion
      #region Interface

      /// <summary>
      /// Synchronizer publishes the map of available containers and their item keys through this
      /// object.
      /// </summary>
      public ICommonStatus CommonStatus
      {
         get { return this.commonStatus; }
      }

      /// <summary>
      /// Synchronizer reads the license to decide whether any container counts as available.
      /// </summary>
      public ILicenseManager LicenseManager
      {
         get { return this.licenseManager; }
      }

      /// <summary>
      /// Synchronizer casts this object to both the refreshable and the plain provider of
      /// CommonConfiguration and of the container configuration dictionary, so the instance passed
      /// must implement all four.
      /// </summary>
      public IConfigurationProvider ConfigurationProvider
      {
         get { return this.configurationProvider; }
      }

      public IProvider<ContainerConfiguration> ContainerConfigurationProvider
      {
         get { return this.containerConfigurationProvider; }
      }

      public IRefreshableProvider<ICollectorSessions> RemoteContainerSessionsProvider
      {
         get { return this.remoteSessionsProvider; }
      }

      public IRefreshableProvider<ICollectorSessionsExtended> LocalContainerSessionsProvider
      {
         get { return this.localSessionsProvider; }
      }

      #endregion    
   }
}
