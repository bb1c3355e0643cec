/*
 * Wraps a command handler log so that a cancelled command stops handling instead of being recorded
 * as a failure. Start, success and cancel notifications pass straight to the wrapped log, and so
 * do failures for any other exception.
 */
namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using System;

    using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;

    internal class UIFacadeCommandHandlerLogCancelProxy : ICommandHandlerLog
    {
        private readonly ICommandHandlerLog target;

        public UIFacadeCommandHandlerLogCancelProxy(ICommandHandlerLog target)
        {
            // The target is checked once here, so the forwarding methods never test it for null.
            this.target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public void CommandHandlingStarted()
        {
            this.target.CommandHandlingStarted();
        }

        public void CommandHandlingSucceded(Guid session, string newState)
        {
            this.target.CommandHandlingSucceded(session, newState);
        }

        public void CommandHandlingFailed(Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                // The type test also matches subclasses such as TaskCanceledException. The wrapped
                // log never sees this failure. The new exception keeps the original as
                // InnerException, and its null message gives it the default cancellation text.
                throw new OperationCanceledException(null, ex);
            }

            this.target.CommandHandlingFailed(ex);
        }

        public void CommandHandlingCanceled()
        {
            this.target.CommandHandlingCanceled();
        }
    }
}
