/*
 * Turns a collect run into a scheduling call on the service manager, passing only the status
 * registrator; the settings, storage and report are left untouched.
 */
namespace Ellavan.Spa.Sit.Container.Collect
{
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Sit.Task.Container.Collect;
    using Ellavan.Spa.Common.Sit.Task.Status;

    internal class Task : Common.Sit.Task.Container.Collect.Task
    {
        protected override void TaskActionCore(Ellavan.Spa.Common.Sit.Task.Container.Collect.Arguments arguments, ref Report report, IStatusRegistrator status, CancellationToken cancellationToken)
        {
            // Arguments of any other type fail here with InvalidCastException.
            var sitServiceManager = ((Arguments)arguments).SitServiceManager;
            var statusReg = status;
            sitServiceManager.ScheduleCollect(statusReg);
        }
    }
}
