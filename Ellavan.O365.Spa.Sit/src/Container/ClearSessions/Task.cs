/*
 * Prunes collector sessions whose container is no longer configured, then asks the UI facade to
 * clear containers for the configured ids, all while a task lock is held. TaskAction takes the
 * lock and calls TaskActionWrapper. The wrapper loads the collector sessions and the container
 * configurations, and it aborts with OperationCanceledException if either provider fails. It then
 * runs ClearContainers. A successful run is registered as a common success. A cancellation is
 * rethrown, and any other exception is downgraded to a common warning.
 */
using System.Collections.Generic;
using System.Linq;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Deprecated;
using Ellavan.Spa.Common.Sit.Resources;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.O365.Spa.Sit.Container.ClearSessions
{
    internal class Task : NoReportTask<Arguments>
    {
        protected override void TaskAction(
            Arguments arguments,
            IStatusRegistrator statusRegistrator,
            CancellationToken cancellationToken)
        {
            // The lock covers the whole wrapper and is released by Dispose even when the wrapper
            // throws.
            using (var lock1 = new AutoLock(arguments.TaskLockPolicy))
            {
                TaskActionWrapper(arguments, statusRegistrator, cancellationToken);
            }
        }

        protected void TaskActionWrapper(Arguments arguments, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            System.Exception throwable;

            // Both provider calls run outside the try block, so a failing provider escapes as
            // OperationCanceledException (with the cause as the inner exception) instead of being
            // logged as a warning.
            if (!arguments.CollectorSessionProvider.TryGet(out ICollectorSessionsExtended collectorSessions, out throwable))
            {
                throw new System.OperationCanceledException(Messages.SIT_COLLECTOR_SESSION_PROVIDER_ERROR, throwable);
            }

            if (!arguments.ContainerConfigurationProvider.TryGet(out Dictionary<System.Guid, ContainerConfiguration> containerConfigurations, out throwable))
            {
                throw new System.OperationCanceledException(Messages.SIT_CONTAINER_CONFIGURATIONS_IS_NULL, throwable);
            }

            try
            {
                ClearContainers(arguments.UIManagerFacade, collectorSessions, containerConfigurations, cancellationToken);
                statusRegistrator.AddCommonSucceeded(ContainerTaskManager.Context.ClearSession.ToString());
            }
            catch (System.OperationCanceledException)
            {
                // Rethrown so that cancellation stops the task rather than being recorded as a
                // warning by the general catch below.
                throw;
            }
            catch (System.Exception ex)
            {
                // Every other failure is recorded as a warning, and the task returns normally.
                statusRegistrator.AddCommonWarning(ContainerTaskManager.Context.ClearSession.ToString(), ex);
            }
        }

        private void ClearContainers(
            StateInTimeUIManagerFacade uIManagerFacade,
            ICollectorSessionsExtended collectorSessions,
            Dictionary<System.Guid, ContainerConfiguration> containerConfigurations,
            CancellationToken cancellationToken)
        {
            // Only session ids that have no configuration are deleted. For example, sessions {A,
            // B} with configurations {A} delete B only. Cancellation is checked before each
            // delete, and deletes already done are not undone.
            foreach (var id in collectorSessions.Items.Keys.Where(id => !containerConfigurations.ContainsKey(id)))
            {
                cancellationToken.ThrowIfCancellationRequested();

                collectorSessions.Delete(id);
            }

            // Runs only after pruning has finished, and receives every configured container id.
            uIManagerFacade.ClearContainers(containerConfigurations.Keys);
        }
    }
}
