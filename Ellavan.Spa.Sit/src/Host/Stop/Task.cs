/*
 * Carries out the stop task: it builds a Stopper and runs it while holding the container task
 * manager lock, then copies the stopped ids onto the report.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Sit.Host.Stop
{
    internal class Task : FullTask<Arguments, Report>
    {
        #region Protected methods
        protected override void TaskAction(Arguments arguments, ref Report report, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            var stopper = new Stopper(arguments.Timeout, arguments.ContainerTaskManagerMap, statusRegistrator, cancellationToken);

            // The using block disposes the AutoLock even if Stop throws, including on
            // cancellation.
            using (new AutoLock(arguments.ContainerTaskManagerLockPolicy))
            {
                stopper.Stop();
            }

            // This line is skipped if Stop throws, so the report then lists nothing from this run.
            report.StoppedItems.AddRange(stopper.StoppedContainers);
        }
        #endregion
    }
}
