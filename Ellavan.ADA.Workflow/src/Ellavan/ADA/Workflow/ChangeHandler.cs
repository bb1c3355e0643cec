/*
 * Base handler that raises ProcessingStarted, runs the subclass's ProcessCore, then raises
 * ProcessingComplete. If ProcessCore throws, the completion event is not raised.
 */
using System;
using Ellavan.ADA.AuditDataModel;
using System.Collections.Generic;

namespace Ellavan.ADA.Workflow
{
    public abstract class ChangeHandler : IChangeHandler
    {
        public event EventHandler ProcessingStarted;
        public event EventHandler ProcessingComplete;

        public void Process( IEnumerable<IChange> changes )
        {
            this.ProcessingStarted?.Invoke( this, EventArgs.Empty );
            this.ProcessCore( changes );
            this.ProcessingComplete?.Invoke( this, EventArgs.Empty );
        }

        protected abstract void ProcessCore( IEnumerable<IChange> changes );
    }
}
