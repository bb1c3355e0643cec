/*
 * Lets tasks that produce no report derive from FullTask: the sealed override ignores the
 * EmptyReport reference and calls a simpler abstract TaskAction that takes only the arguments,
 * registrator and token.
 */
using System.Threading;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task {
    internal abstract class NoReportTask<TArgs> : FullTask<TArgs, EmptyReport> where TArgs : TaskArguments {

        protected sealed override void TaskAction(TArgs args, ref EmptyReport report, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken) =>
            TaskAction(args, statusRegistrator, cancellationToken);

        protected abstract void TaskAction(TArgs args, IStatusRegistrator  statusRegistrator, CancellationToken cancellationToken);
    }
}
