 /*
  * Carries what the zero-session snapshot removal task needs for one container: the container id,
  * which goes to the ContainerTaskArguments base, plus a container configuration provider, a local
  * AIC sessions provider and a snapshot synchronizer. The constructor stores each reference as
  * given, and the task reads them back through read-only properties.
  */
 using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Container;
using System;


namespace Ellavan.O365.Spa.Sit.Container.RemoveFromAicSession
{
   internal class Arguments : ContainerTaskArguments
   {
      private readonly IProvider<ContainerConfiguration> containerConfigurationProvider;
      private readonly IProvider<IContainerSessionsExtended> localSessionsProvider;
      /// <summary>
      /// The removal task uses this synchronizer to lock each snapshot before deleting it and to
      /// unlock it afterwards, so it decides which snapshots may be touched.
      /// </summary>
      private readonly AicSessionSnapshotsSynchronizer zeroSessionSnapshotSynchronizer;


      #region Constructor

      /// <summary>
      /// The constructor does no validation; a null passed here surfaces only when the task calls
      /// TryGet or a lock method on it.
      /// </summary>
      public Arguments(Guid containerId,
                       IProvider<ContainerConfiguration> containerConfigurationProvider,
                       IProvider<IContainerSessionsExtended> localSessionsProvider,
                       AicSessionSnapshotsSynchronizer zeroSessionSnapshotSynchronizer)
         : base(containerId)
      {
         this.containerConfigurationProvider = containerConfigurationProvider;
         this.localSessionsProvider = localSessionsProvider;
         this.zeroSessionSnapshotSynchronizer = zeroSessionSnapshotSynchronizer;
      }

      #endregion
      #region Interface

      public IProvider<ContainerConfiguration> ConfigurationProvider
      {
         get { return this.containerConfigurationProvider; }
      }

      public IProvider<IContainerSessionsExtended> LocalSessionsProvider
      {
         get { return this.localSessionsProvider; }
      }

      public AicSessionSnapshotsSynchronizer ZeroSessionSynchronizer
      {
         get { return this.zeroSessionSnapshotSynchronizer; }
      }

      #endregion
   }
}
