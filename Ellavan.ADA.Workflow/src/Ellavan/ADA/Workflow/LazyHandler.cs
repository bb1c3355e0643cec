using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// Lazy ChangeHandler that is created during a collection processing.
    /// </summary>
    public class LazyHandler : IChangeHandler
    {
        private readonly Func<IChangeHandler> _handlerCreator;
        public LazyHandler(Func<IChangeHandler> handlerCreator)
        {
            _handlerCreator = handlerCreator;
        }
        public void Process(IEnumerable<IChange> changes)
        {
            // The creator runs on every Process call, so each batch goes to a newly created
            // handler unless the creator caches one.
            _handlerCreator().Process(changes);
        }
    }
}
