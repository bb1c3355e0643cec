/*
 * Declares a task that runs with typed arguments and a status registrator, and passes its
 * TaskResult and typed report to a nextStep callback instead of returning them.
 */
namespace Ellavan.Spa.Common.Sit.Task
{
    using System;
    using System.Threading;
    using Ellavan.Spa.Common.Sit.Task.Status;

    internal interface ITask<TArgs, TReport> where TArgs : TaskArguments where TReport : TaskReport
    {
        void Execute(TArgs arguments, IStatusRegistrator statusRegistrator, Action<TaskResult, TReport> nextStep, CancellationToken cancellationToken);
    }
}
