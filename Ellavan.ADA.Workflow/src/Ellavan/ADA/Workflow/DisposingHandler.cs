using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;


namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// The decorator disposes given objects after the source changeHandler processes a collection of changes.
    /// It's necessary because we should flush our changes to storage.
    /// </summary>
    public class DisposingHandler : ChangeHandler
    {
        private IChangeHandler _sourceHandler;
        private List<IDisposable> _objectsToDispose;
        public DisposingHandler(IChangeHandler sourceHandler, List<IDisposable> objs2Dispose)
        {
            _sourceHandler = sourceHandler;
            _objectsToDispose = objs2Dispose;
            // Disposal runs on ProcessingComplete, after the source handler has finished; both the
            // list and its entries may be null and are skipped.
            ProcessingComplete += (sender, e) => _objectsToDispose?.ForEach(f => f?.Dispose());
        }

        // 015's ChangeHandlerBuilder hands the one converter to dispose.
        public DisposingHandler(IChangeHandler sourceHandler, IDisposable obj2Dispose)
            : this(sourceHandler, new List<IDisposable> { obj2Dispose })
        {
        }

        protected override void ProcessCore(IEnumerable<IChange> changes)
        {
            _sourceHandler.Process(changes);
        }
    }
}
