/*
 * Combines several command executor logs into one ICommandExecutorLog. Start, success and cancel
 * events are relayed to the components without a result. The failure event instead collects each
 * component's boolean answer and merges them into one value, so the caller sees true if at least
 * one component returned true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    internal class UIFacadeCommandExecutorLogCompositor : Compositor<ICommandExecutorLog>,
        ICommandExecutorLog
    {
        public UIFacadeCommandExecutorLogCompositor(params ICommandExecutorLog[] components)
            : base(components)
        {
        }

        public void CommandExecutingStarted(Guid commandKey, string commandInfo)
        {
            this.ExecuteActionForAllComponents(l =>
                l.CommandExecutingStarted(commandKey, commandInfo));
        }

        public void CommandExecutingSucceded(Guid commandKey, string commandInfo)
        {
            this.ExecuteActionForAllComponents(l =>
                l.CommandExecutingSucceded(commandKey, commandInfo));
        }

        public bool CommandExecutingFailed(Exception exception)
        {
            List<bool> executingResults = this.ExecuteFunctionForAllComponents(l =>
                l.CommandExecutingFailed(exception));

            // Seeding with false and folding with OR means an empty list yields false; for
            // example, answers false, true, false fold to true. All answers are already gathered
            // before the fold runs.
            bool result = executingResults.Aggregate(false, (acc, val) => acc | val);
            
            return result;
        }

        public void CommandExecutingCanceled(Guid commandKey, string commandInfo)
        {
            this.ExecuteActionForAllComponents(l =>
                l.CommandExecutingCanceled(commandKey, commandInfo));
        }
    }
}
