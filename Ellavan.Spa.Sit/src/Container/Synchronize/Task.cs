/*
 * Runs container synchronization. It fetches the container configuration and then the common
 * configuration from the providers in the arguments, and reports the outcome through the
 * arguments' result handler. A missing configuration cancels the task by throwing, while a failure
 * during reporting is recorded on the status registrator instead.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;
using System;
using static Ellavan.Spa.Common.Sit.Task.Container.ContainerTaskManager;

namespace Ellavan.Spa.Sit.Container.Synchronize
{
   internal class Task :
      Common.Sit.Task.Container.Synchronize.Task
   {
      // The two messages this task cancels with; their text is lost with the part of the class
      // that held them, so they say what failed.
      private const string NotReceivedContainerConfigurationMessage = "The container configuration was not received";
      private const string NotReceivedCommonConfigurationMessage = "The common configuration was not received";

      protected override void TaskAction(
          Common.Sit.Task.Container.Synchronize.Arguments args,
          ref Common.Sit.Task.Container.Synchronize.Report report,
          IStatusRegistrator statusRegistrator,
          CancellationToken cancellationToken)
      {
         // The cast needs the local Arguments subclass; any other Arguments instance throws
         // InvalidCastException here.
         SynchronizeAction((Arguments)args, ref report, statusRegistrator, cancellationToken);
      }

      private void SynchronizeAction(
          Arguments args,
          ref Common.Sit.Task.Container.Synchronize.Report report,
          IStatusRegistrator statusRegistrator,
          CancellationToken cancellationToken)
      {
         if (!args.ContainerConfigurationProvider.TryGet(out var config, out Exception exceptionContainerConfig))
         {
            args.ContainerConfigurationRefreshResultHandler(false, false, null, null);

            throw new OperationCanceledException(NotReceivedContainerConfigurationMessage, exceptionContainerConfig);
         }

         if (!args.CommonConfigurationProvider.TryGet(out var commonConfig, out Exception exceptionCommonConfig))
         {
            // The container configuration was already read, so it is passed along while both flags
            // are false and the common configuration is null.
            args.ContainerConfigurationRefreshResultHandler(false, false, null, config);

            throw new OperationCanceledException(NotReceivedCommonConfigurationMessage, exceptionCommonConfig);
         }

         try
         {
            // The two flags come from the container configuration, and only when this call returns
            // is the container marked as succeeded for the Synchronize context.
            args.ContainerConfigurationRefreshResultHandler(
               config.IsStateInTimeEnabled(),
               config.IsAicEnabled(),
               commonConfig,
               config);
            statusRegistrator.AddContainerSucceeded(Context.Synchronize.ToString(), args.ContainerId);
         }
         catch (Exception ex)
         {
            // The handler gets the same all-false, all-null values as a failed container read, and
            // the exception goes to the registrator rather than being thrown.
            args.ContainerConfigurationRefreshResultHandler(false, false, null, null);
            statusRegistrator.AddContainerFailed(Context.Synchronize.ToString(), args.ContainerId, ex);
         }
      }
   }
}
