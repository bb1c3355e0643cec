/*
 * Wraps a delegate as a generic changes processor, so ProcessChanges simply invokes the supplied
 * action on its argument.
 */
using System;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class ActionChangesProcessor<T> : IGenericChangesProcessor<T>
    {
        private readonly Action<T> action;

        public ActionChangesProcessor(Action<T> action)
        {
            this.action = action;
        }

        public void ProcessChanges(T changes)
        {
            action(changes);
        }
    }
}
