/*
 * Runs an action only once a retention limit is exceeded, and resets that state; the context form
 * takes a context with each action and resets by predicate.
 */
using System;

namespace Ellavan.Common.Sit.RetentionExecutor
{
    public interface IRetentionExecutor
    {
        void ExecuteIfRetentionExceeded(Action action);

        void ResetRetentionState();
    }

    public interface IRetentionExecutor<TContext>
    {
        void ExecuteIfRetentionExceeded(Action action, TContext context);

        void ResetRetentionState(Func<TContext, bool> predicate);
    }
}
