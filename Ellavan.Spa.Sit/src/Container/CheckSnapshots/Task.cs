/*
 * Runs the snapshot check for a container by handing the status registrator to the service manager
 * from its arguments; no report is filled and the cancellation token is not passed on.
 */
namespace Ellavan.Spa.Sit.Container.CheckSnapshots
{
    using Common.Sit.Task.Container;
    using Sit.Container.SitServiceManager;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Sit.Task;
    using Ellavan.Spa.Common.Sit.Task.Status;
    using Ellavan.Spa.Common.Sit.UI;

    internal class Task : NoReportTask<Arguments>
    {
        protected override void TaskAction(Arguments arguments, IStatusRegistrator status, CancellationToken cancellationToken)
        {
            Arguments taskArguments = arguments;
            var serviceManager = taskArguments.SitServiceManager;
            var statusReg = status;
            serviceManager.CheckAvailableSnapshots(statusReg);
        }
    }
}
