/*
 * Runs the container synchronization task. It reads the common configuration and the container
 * configuration list from their providers, builds a Synchronizer from those and the task
 * arguments, and runs it while an AutoLock built from the container task manager lock policy is
 * held. It then copies the added, removed, validated and full container lists into the report.
 */
namespace Ellavan.Spa.Sit.Host.Synchronize
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Common.Sit.Config;
    using Ellavan.Spa.Common.Sit.Task;
    using Ellavan.Spa.Common.Sit.Task.Status;
    using Ellavan.Spa.Core.Audit.Database;
    using Ellavan.Spa.Core.Configurations.Interfaces;

    class Task: FullTask<Arguments, Report>
    {
        protected override void TaskAction(Arguments arguments, 
            ref Report report,
            IStatusRegistrator taskContextRegistrator,
            CancellationToken token)
        {
            // A failed read aborts the task with OperationCanceledException, passing the
            // provider's exception as the inner one, before any synchronization starts.
            if (!arguments.CommonConfigurationProvider.TryGet(out var commonConfiguration, out var ex))
                throw new OperationCanceledException(nameof(CommonConfiguration), ex);

            // The same ex variable is reused, so the second failure carries its own provider's
            // exception.
            if (!arguments.ContainersConfigurationsProvider.TryGet(out var containerConfigurations, out ex))
                throw new OperationCanceledException(nameof(ContainerConfiguration) + " list", ex);

            Synchronizer synchronizer = new Synchronizer(
                commonConfiguration,
                containerConfigurations,
                arguments.LicenseManager,
                arguments.AvailableContainersConsumer,
                arguments.ContainerDatabaseFacadeMap,
                arguments.ContainerTaskManagerMap,
                arguments.HistoricalSessionUploadedToRemoteStorageHandler,
                arguments.DatabaseFacadeFactory,
                arguments.ContainerBackgroundTaskManagerFactory,
                taskContextRegistrator,
                arguments.UpdateDisplayState,
                token);

            // The using block disposes the AutoLock even when Synchronize throws.
            using (AutoLock autoLock = new AutoLock(arguments.ContainerTaskManagerLockPolicy))
            {
                synchronizer.Synchronize();
            }

            // The report is filled only after Synchronize returns. AddRange appends, so entries
            // already in the report stay and the new ones follow them.
            report.AddedItems.AddRange(synchronizer.AddedContainers);
            report.RemovedItems.AddRange(synchronizer.RemovedContainers);
            report.ValidatedItems.AddRange(synchronizer.ValidatedContainers);
            report.AllItems.AddRange(synchronizer.AllContainers);
        }
    }
}
