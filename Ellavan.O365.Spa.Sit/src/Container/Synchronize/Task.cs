 /*
  * Supplies this project's body for the common container Synchronize task. TaskAction downcasts
  * the base arguments to this namespace's Arguments. It then builds a Synchronizer from their
  * callback, license manager, status and providers, plus the status registrator given for this
  * run, and runs one Synchronize.
  */
 using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.Report;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.O365.Spa.Sit.Container.Synchronize
{
   internal class Task : Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Task
   {
      protected override void TaskAction( Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Arguments arguments,
                                          ref Ellavan.Spa.Common.Sit.Task.Container.Synchronize.Report report,
                                          Ellavan.Spa.Common.Sit.Task.Status.IStatusRegistrator statusRegistrator,
                                          CancellationToken cancellationToken )
      {
         // The cast throws InvalidCastException if the task is started with the base Arguments
         // type, so callers must supply this namespace's Arguments.
         Arguments typedArguments = (Arguments)arguments;
         // A new Synchronizer is built on every run, so nothing carries over between runs beyond
         // what the providers and status objects themselves hold.
         Ellavan.O365.Spa.Sit.Container.Synchronize.Synchronizer synchronizer = new Synchronizer( typedArguments.ContainerId,
                                                                                                  typedArguments.ContainerConfigurationRefreshResultHandler,
                                                                                                  typedArguments.LicenseManager,
                                                                                                  typedArguments.CommonStatus,
                                                                                                  statusRegistrator,
                                                                                                  typedArguments.ConfigurationProvider,
                                                                                                  typedArguments.ContainerConfigurationProvider,
                                                                                                  typedArguments.RemoteContainerSessionsProvider,
                                                                                                  typedArguments.LocalContainerSessionsProvider );
         // Synchronize records step failures in statusRegistrator itself, so this call normally
         // returns even when a step fails.
         synchronizer.Synchronize();
      }
   }
}
