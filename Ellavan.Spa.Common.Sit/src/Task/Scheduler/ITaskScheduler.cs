/*
 * Declares a scheduler that runs cancellable work per context at a TimeSpan period. It has failure
 * and cancellation events and lets a caller check, force or cancel a scheduled run. Changing the
 * next period reports its outcome as a SetPeriodResult.
 */
namespace Ellavan.Spa.Common.Sit.Task.Scheduler
{
    using System;
    using System.Threading;

    internal interface ITaskScheduler<TContext> : IDisposable
    {
        event TaskFailedEventHandler<TContext> OnTaskFailed;

        event TaskCancelledEventHandler<TContext> OnTaskCancelled;

        bool IsScheduled(TContext context);

        bool TryForce(TContext context);

        bool TryCancel(TContext context);

        void Schedule(Action<CancellationToken> work, TContext context, TimeSpan period);

        SetPeriodResult TrySetNextSchedulePeriod(TContext context, TimeSpan period);
    }
}
