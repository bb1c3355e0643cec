/*
 * Declares an executor that runs cancellable work per context, either starting it or queuing it,
 * with failure and cancellation events, per-context cancel and status checks, and a cancel-all
 * call that maps each context to a bool.
 */
namespace Ellavan.Spa.Common.Sit.Task.Executor
{
    using System;
    using System.Threading;
    using System.Collections.Generic;

    internal interface ITaskExecutor<TContext> : IDisposable
    {
        event TaskFailedEventHandler<TContext> OnTaskFailed;

        event TaskCancelledEventHandler<TContext> OnTaskCancelled;

        bool TryCancel(TContext context);

        bool IsExecuting(TContext context);

        Dictionary<TContext, bool> CancellAll();

        bool IsAnyTaskExist();

        BeginExecutionStatus BeginExecute(Action<CancellationToken> work, TContext context);
    }
}
