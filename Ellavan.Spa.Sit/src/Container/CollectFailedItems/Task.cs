/*
 * Delegates collecting the container's failed items to the service manager, which receives only
 * the status registrator; the report is not filled here.
 */
namespace Ellavan.Spa.Sit.Container.CollectFailedItems
{
    using Sit.Container.SitServiceManager;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems;
    using Ellavan.Spa.Common.Sit.Task.Status;

    internal class Task : Common.Sit.Task.Container.CollectFailedItems.Task
    {
        protected override void TaskAction(Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Arguments arguments, ref Report report, IStatusRegistrator status, CancellationToken cancellationToken)
        {
            // Arguments not of this namespace's subtype throw InvalidCastException here.
            var sitServiceManager = ((Arguments)arguments).SitServiceManager;
            var statusReg = status;
            sitServiceManager.ScheduleCollectFailedItems(statusReg);
        }
    }
}
