/*
 * Schedules collection of one item, or of the whole container when no item name is given, and
 * records the outcome for the container under the scanner context.
 */
namespace Ellavan.Spa.Sit.Container.CollectItem
{
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Sit.Task.Container;
    using Ellavan.Spa.Common.Sit.Task.Container.CollectItem;
    using Ellavan.Spa.Common.Sit.Task.Status;
    using System;

    internal class Task : Common.Sit.Task.Container.CollectItem.Task
    {
        protected override void TaskAction(Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Arguments arguments, ref Report report, IStatusRegistrator status, CancellationToken cancellationToken)
        {
            // Any exception, including a failed cast or a scheduling error, is recorded as a
            // container failure instead of reaching the caller; success is recorded only after
            // scheduling returns.
            try
            {
                Arguments taskArguments = (Arguments)arguments;
                this.ActionCore(taskArguments, status, cancellationToken);
                status.AddContainerSucceeded(SitServiceContext.Scanner.ToString(), taskArguments.ContainerId);
            }
            catch (Exception ex)
            {
                // Uses the base-typed arguments, which are still available when the cast above
                // failed.
                status.AddContainerFailed(SitServiceContext.Scanner.ToString(), arguments.ContainerId, ex);
            }
        }

        private void ActionCore(Arguments arguments, IStatusRegistrator status, CancellationToken cancellationToken)
        {
            // A null or empty ItemName falls back to scheduling a full collect for the container.
            if (!string.IsNullOrEmpty(arguments.ItemName))
            {
                var serviceManager = arguments.SitServiceManager;
                var statusReg = status;
                serviceManager.ScheduleCollectItem(statusReg, arguments.ItemName);
            }
            else
            {
                arguments.SitServiceManager.ScheduleCollect(status);
            }
        }
    }
}
