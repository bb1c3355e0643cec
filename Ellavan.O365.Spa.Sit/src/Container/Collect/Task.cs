/*
 * Runs container collection only when the current license is neither expired nor unavailable. With
 * an invalid license the task logs and returns without registering any status. Otherwise the
 * collect manager gathers items, and the outcome is registered as container success or failure.
 */
using System;

using Common.Logging;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Container.Collect;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.O365.Spa.Sit.Container.Collect
{
    internal class Task : Ellavan.Spa.Common.Sit.Task.Container.Collect.Task
    {
        static private readonly ILog _log = LogManager.GetCurrentClassLogger();

        private bool IsValid(ILicenseManager licenseManager)
        {
            var license = licenseManager.GetLicense();

            // Both flags must be false. An expired license or an unavailable one each blocks
            // collection.
            return (!license.IsExpired && !license.IsUnavailable);
        }

        protected override void TaskActionCore(Ellavan.Spa.Common.Sit.Task.Container.Collect.Arguments args, ref Ellavan.Spa.Common.Sit.Task.Container.Collect.Report report, IStatusRegistrator statusRegistrator,
            CancellationToken cancellationToken)
        {
            // The cast runs outside the try block, so arguments that are not this project's
            // Arguments type throw InvalidCastException to the caller.
            Arguments arguments = (Arguments)args;

            try
            {
                if (!IsValid(arguments.LicenseManager))
                {
                    _log.Info(ResourceStrings.SIT_COLLECT_TASK_LICENSE_EXPIRED_OR_UNAVAILABLE);
                    // Returning here records neither success nor failure for the container.
                    return;
                }

                arguments.ContainerCollectManager.CollectItems();
                statusRegistrator.AddContainerSucceeded(ContainerTaskManager.Context.Collect.ToString(), args.ContainerId);
            }
            catch (Exception ex)
            {
                statusRegistrator.AddContainerFailed(ContainerTaskManager.Context.Collect.ToString(), args.ContainerId, ex);
            }
        }
    }
}
