/*
 * Lets tasks that take no input derive from FullTask with EmptyArguments fixed as the argument
 * type and implement a shorter TaskAction that drops the arguments.
 */
using System.Threading;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task
{
    internal abstract class BaseNoArgumentsTask<TReport> : FullTask<EmptyArguments, TReport> where TReport : TaskReport, new()
    {
        protected sealed override void TaskAction(EmptyArguments arguments, ref TReport report, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            // The override is sealed, so derived classes can only override the argument-free
            // overload. The report is passed by ref, so a replaced report reaches the caller.
            TaskAction(ref report, statusRegistrator, cancellationToken);
        }

        protected abstract void TaskAction(ref TReport report, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken);
    }
}
