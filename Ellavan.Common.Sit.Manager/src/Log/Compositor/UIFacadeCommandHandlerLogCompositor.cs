/*
 * Exposes several command handler logs as one ICommandHandlerLog, relaying each handling event to
 * the components through the base helper. Unlike the executor compositor, every event here returns
 * nothing, so no component answers are combined.
 */
using System;

using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    internal class UIFacadeCommandHandlerLogCompositor : Compositor<ICommandHandlerLog>,
        ICommandHandlerLog
    {
        public UIFacadeCommandHandlerLogCompositor(params ICommandHandlerLog[] components)
            : base(components)
        {
        }

        /// <summary>
        /// Start and cancel carry no arguments, so components get no command key for these two
        /// events; only success reports the key and info.
        /// </summary>
        public void CommandHandlingStarted()
        {
            this.ExecuteActionForAllComponents(l => l.CommandHandlingStarted());
        }

        public void CommandHandlingSucceded(Guid commandKey, string commandInfo)
        {
            this.ExecuteActionForAllComponents(l => l.CommandHandlingSucceded(commandKey, commandInfo));
        }

        public void CommandHandlingFailed(Exception exception)
        {
            this.ExecuteActionForAllComponents(l => l.CommandHandlingFailed(exception));
        }

        public void CommandHandlingCanceled()
        {
            this.ExecuteActionForAllComponents(l => l.CommandHandlingCanceled());
        }
    }
}
