 /*
  * Runs one configuration sync for a single container and reports the result to its owner through
  * a callback. Synchronize first refreshes the common configuration and the map of all container
  * configurations, and publishes the available containers to the common status. The refresh counts
  * as successful only if this container is present, state-in-time enabled and licensed. Only then
  * are the local and then the remote session providers refreshed. The callback then receives the
  * flags and configurations, or false, false and nulls. Each step records success or failure in
  * the status registrator instead of throwing.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Container.Synchronize
{
   //Container consider itself as disabled in the following cases:
   // - Failed to get common or container configuration;
   // - Configuration is marked as Disabled;
   // - There is no availbale license ( expired or simular ).
   internal class Synchronizer
   {
      private readonly Guid containerId;
      /// <summary>
      /// This callback is invoked once per Synchronize, either from handleConfiguration or from
      /// removeConfiguration.
      /// </summary>
      private readonly Action<bool, bool, CommonConfiguration, ContainerConfiguration> containerConfigRefreshResultHandler;

      private readonly ICommonStatus commonStatus;
      private readonly IStatusRegistrator statusRegistrator;
      private readonly IConfigurationProvider configurationProvider;
      private readonly IProvider<ContainerConfiguration> containerConfigurationProvider;
      private readonly IRefreshableProvider<ICollectorSessions> remoteSessionsProvider;
      private readonly IRefreshableProvider<ICollectorSessionsExtended> localSessionsProvider;
      private readonly ILicenseManager licenseManager;

      #region Constructor 

      public Synchronizer(
         Guid containerId,
         Action<bool, bool, CommonConfiguration, ContainerConfiguration> config,
         ILicenseManager licenseMng, ICommonStatus commonStatus, IStatusRegistrator statusRegistrator,
         IConfigurationProvider configurationProvider,
         IProvider<ContainerConfiguration> containerConfigProvider,
         IRefreshableProvider<ICollectorSessions> remoteSessionsProvider,
         IRefreshableProvider<ICollectorSessionsExtended> localSessionsProvider )
      {
         this.containerId = containerId;
         this.commonStatus = commonStatus;
         // Each provider, the callback and the registrator pass through Throw.IfNullElseReturn
         // before being stored. containerId and commonStatus are stored directly.
         this.statusRegistrator = Throw.IfNullElseReturn( statusRegistrator, $"{nameof(statusRegistrator)}" );
         this.configurationProvider = Throw.IfNullElseReturn( configurationProvider, $"{nameof(configurationProvider)}" );
         this.containerConfigurationProvider = Throw.IfNullElseReturn( containerConfigProvider, $"{nameof(containerConfigProvider)}" );
         this.containerConfigRefreshResultHandler = Throw.IfNullElseReturn( config, $"{nameof(config)}" );
         this.remoteSessionsProvider = Throw.IfNullElseReturn( remoteSessionsProvider, $"{nameof(remoteSessionsProvider)}" );
         this.localSessionsProvider = Throw.IfNullElseReturn( localSessionsProvider, $"{nameof(localSessionsProvider)}" );
         this.licenseManager = Throw.IfNullElseReturn( licenseMng, $"{nameof(licenseMng)}" );
      }

      #endregion
      #region Interface

      public void Synchronize()
      {
         CommonConfiguration commonConfiguration;
         ContainerConfiguration containerConfiguration;
         bool isConfigurationRefreshed;

         this.refreshConfiguration( out commonConfiguration, out containerConfiguration, out isConfigurationRefreshed );

         // When the refresh did not count as successful, the session providers are not refreshed
         // and keep whatever they held before.
         if ( isConfigurationRefreshed )
         {
            this.refreshLocalSessions();
            this.refreshRemoteSessions();
         }

         // The branch depends on whether both configurations were obtained, not on
         // isConfigurationRefreshed. So a container that is present but disabled, or without an
         // active license, still reaches handleConfiguration with its own flags. A failed fetch or
         // an absent container id goes to removeConfiguration.
         if ( null != commonConfiguration
              && null != containerConfiguration )
         {
            this.handleConfiguration( commonConfiguration,
               containerConfiguration );
         }
         else
         {
            this.removeConfiguration();
         }
      }

      #endregion
      #region Implementation

      private void refreshConfiguration( out CommonConfiguration commonConfiguration,
                                              out ContainerConfiguration containerConfiguration, 
                                              out bool isConfigurationRefreshed )
      {
         // Both outputs start as null, so a failure at any point leaves at least the container
         // configuration null and sends Synchronize to removeConfiguration.
         commonConfiguration = null;
         containerConfiguration = null;
         Dictionary<Guid, ContainerConfiguration> containerConfigurationMap = null;

         try
         {
            ((IRefreshableProvider<CommonConfiguration>)this.configurationProvider).Refresh();
            // One object serves both the common configuration and the per-container map. Each is
            // refreshed just before its Get, so the values read come from this refresh.
            commonConfiguration = ((IProvider<CommonConfiguration>)this.configurationProvider).Get();

            ((IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>>)this.configurationProvider).Refresh();

            containerConfigurationMap = ((IProvider<Dictionary<Guid, ContainerConfiguration>>)this.configurationProvider).Get();
            // With an active license, the published map lists only state-in-time enabled
            // containers, each mapped to its item keys. For example, A (enabled, items x and y)
            // and B (disabled) give {A: [x, y]}. Without an active license the map is empty.
            if ( this.isLicenseActive() )
            {
               this.commonStatus.SetAvailableContainers( containerConfigurationMap
                                                         .Where(t => t.Value.IsStateInTimeEnabled())
                                                         .ToDictionary( t => t.Key,
                                                                 t => (IEnumerable<HostItemKey>)t.Value.ItemConfigurationMap.Keys ) );
            }
            else
            {
               this.commonStatus.SetAvailableContainers( new Dictionary<Guid, IEnumerable<HostItemKey>>() );
            }

            // TryGetValue sets containerConfiguration to null when the id is absent. The license
            // is read a second time here.
            isConfigurationRefreshed = containerConfigurationMap.TryGetValue( this.containerId, out containerConfiguration )
                                       && containerConfiguration.IsStateInTimeEnabled()
                                       && this.isLicenseActive();
            this.statusRegistrator.AddContainerSucceeded( TaskContext.SynchronizeConfiguration.ToString(), this.containerId );
         }
         catch ( Exception exception )
         {
            // Any exception leaves the refresh marked as failed and is recorded rather than
            // thrown. This includes an InvalidCastException from the provider casts, or a failed
            // license lookup.
            isConfigurationRefreshed = false;
            this.statusRegistrator.AddContainerFailed( TaskContext.SynchronizeConfiguration.ToString(), this.containerId, exception );
         }
      }

      private void refreshLocalSessions()
      {
         // The failure is recorded outside the catch. A failed refresh never stops the remote
         // refresh or the configuration handling that follow.
         Exception exception = null;

         try
         {
            this.localSessionsProvider.Refresh();

            this.statusRegistrator.AddContainerSucceeded( TaskContext.RefreshLocalSessionsProvider.ToString(), this.containerId );
         }
         catch ( Exception e )
         {
            exception = e;
         }

         if ( null != exception )
         {
            this.statusRegistrator.AddContainerFailed( TaskContext.RefreshLocalSessionsProvider.ToString(), this.containerId, exception );
         }
      }

      /// <summary>
      /// Mirrors refreshLocalSessions, using its own status context.
      /// </summary>
      private void refreshRemoteSessions()
      {
         Exception exception = null;

         try
         {
            this.remoteSessionsProvider.Refresh();

            this.statusRegistrator.AddContainerSucceeded( TaskContext.RefreshRemoteSessionProvider.ToString(), this.containerId );
         }
         catch ( Exception e )
         {
            exception = e;
         }

         if ( null != exception )
         {
            this.statusRegistrator.AddContainerFailed( TaskContext.RefreshRemoteSessionProvider.ToString(), this.containerId, exception );
         }
      }

      /// <summary>
      /// An exception thrown by the owner's callback is recorded under HandleConfiguration instead
      /// of escaping Synchronize.
      /// </summary>
      private void handleConfiguration( CommonConfiguration commonConfiguration,
                                        ContainerConfiguration containerConfiguration )
      {
         Exception exception = null;

         try
         {
            this.containerConfigRefreshResultHandler( containerConfiguration.IsStateInTimeEnabled(),
                                                      containerConfiguration.IsAicEnabled(),
                                                      commonConfiguration,
                                                      containerConfiguration );

            this.statusRegistrator.AddContainerSucceeded( TaskContext.HandleConfiguration.ToString(), this.containerId );
         }
         catch ( Exception e )
         {
            exception = e;
         }

         if ( null != exception )
         {
            this.statusRegistrator.AddContainerFailed( TaskContext.HandleConfiguration.ToString(), this.containerId, exception );
         }
      }

      /// <summary>
      /// Active means neither expired nor unavailable. A null license would throw here, which
      /// refreshConfiguration records as a failed refresh.
      /// </summary>
      private bool isLicenseActive()
      {
         LicenseData lic = this.licenseManager.GetLicense();

         return !lic.IsExpired && !lic.IsUnavailable;
      }

      /// <summary>
      /// Signals the disabled state with false for both flags and null configurations. It uses the
      /// same HandleConfiguration status context as the normal path.
      /// </summary>
      private void removeConfiguration()
      {
         Exception exception = null;

         try
         {
            this.containerConfigRefreshResultHandler( false,
               false,
               null,
               null );

            this.statusRegistrator.AddContainerSucceeded( TaskContext.HandleConfiguration.ToString(), this.containerId );
         }
         catch ( Exception e )
         {
            exception = e;
         }

         if ( null != exception )
         {
            this.statusRegistrator.AddContainerFailed( TaskContext.HandleConfiguration.ToString(), this.containerId, exception );
         }
      }

      #endregion
   }
}
