/*
 * Collects AIC items for one container. The task first checks the license, then refreshes the
 * container configurations, updates the AIC host cache priority from them, and collects only if
 * the container is active. An invalid license logs and returns with no status. An inactive
 * container gets a warning instead of collection. In both of these branches the container is then
 * also registered as succeeded. A tenant clash is recorded as an item warning, and any other
 * exception is recorded as a container failure.
 */
using System;

using Common.Logging;

using Ellavan.O365.Spa.Sit.Collect.Async;
using Ellavan.O365.Spa.Sit.Properties;
using Ellavan.O365.Spa.Sit.AIC;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Task.Aggregation;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.O365.Spa.Sit.Container.CollectAic
{
    internal class Task : Ellavan.Spa.Common.Sit.Task.FullTask<Arguments, Report>
    {
        static private readonly ILog _log = LogManager.GetCurrentClassLogger();

        private bool IsValid(ILicenseManager licenseManager)
        {
            var license = licenseManager.GetLicense();

            return (!license.IsExpired && !license.IsUnavailable);
        }

        protected override void TaskAction(Arguments arguments, ref Report report, IStatusRegistrator taskStatusRegistrator, CancellationToken cancellationToken)
        {
            try
            {
                if (!IsValid(arguments.LicenseManager))
                {
                    _log.Info(ResourceStrings.SIT_COLLECTAIC_TASK_LICENSE_EXPIRED_OR_UNAVAILABLE);
                    return;
                }

                // The refresh comes first so that the cache priority update and the
                // active-container check both read current configurations.
                arguments.ContainersRefreshableProvider.Refresh();

                var containerconfiguration = arguments.ContainersRefreshableProvider.Get();
                ItemToAicHostCacheHelper.UpdateCachePriority(containerconfiguration);

                Guid instanceId = arguments.ContainerId;

                // The provider is read a second time here instead of reusing
                // containerconfiguration.
                if (!ItemToAicHostCacheHelper.IsActiveContainer(instanceId.ToString(), arguments.ContainersRefreshableProvider.Get()))
                {
                    _log.Info($"InstanceId: {arguments.ContainerId} is not belongs to active containers. It has been skipped");
                    // Only a warning is added here, and execution falls through to the success
                    // registration below.
                    taskStatusRegistrator.AddContainerWarning(ContainerTaskManager.Context.CollectAic.ToString(), arguments.ContainerId, new System.Exception(Resources.FailedToCollectAicWithSameTenant));
                }
                else
                {
                    _log.Info($"AIC InstanceId is {arguments.ContainerId}");
                    arguments.ContainerCollectManager.CollectAicItems();
                }

                // Reached on both branches, so a skipped container is recorded as both warned and
                // succeeded.
                taskStatusRegistrator.AddContainerSucceeded(ContainerTaskManager.Context.CollectAic.ToString(), arguments.ContainerId);
            }
            catch (ItemWithExistingTenantException ex)
            {
                // The warning is attached to the offending item, and no container success is
                // recorded because this exception skips the registration above.
                taskStatusRegistrator.AddItemWarning(ContainerTaskManager.Context.CollectAic.ToString(), ex.Item, ex.Ex);
            }
            catch (Exception ex)
            {
                // Any other exception, including cancellation, becomes a container failure and is
                // not rethrown.
                taskStatusRegistrator.AddContainerFailed(ContainerTaskManager.Context.CollectAic.ToString(), arguments.ContainerId, ex);
            }
        }
    }
}
