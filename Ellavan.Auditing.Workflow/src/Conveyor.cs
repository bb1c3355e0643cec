/*
 * Passes data through an ordered list of handlers, and each handler gets its own batch from the
 * provider under the handler's name. A handler exception is traced and forwarded to the optional
 * error handler, and the remaining handlers still run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.Auditing.Workflow
{
    public class Conveyor<T> : IAuditDataConveyor<T>
    {
        private List<AuditDataHandler<T>> _handlers;
        private IWorkflowExceptionHandler _errorHandler;

        public Conveyor(IEnumerable<AuditDataHandler<T>> handlers, IWorkflowExceptionHandler errorHandler = null)
        {
            Handlers = new List<AuditDataHandler<T>>();

            // A null handler sequence leaves the conveyor empty, so Process does nothing.
            if(handlers!=null)
                Handlers.AddRange(handlers);

            _errorHandler = errorHandler;
        }

        private List<AuditDataHandler<T>> Handlers
        {
            get { return _handlers; }
            set { _handlers = value; }
        }

        public void Process(IBookmarkBasedBatchProvider<T> provider)
        {
            foreach (var handler in Handlers)
            {
                // CreateBatch is outside the try, so an exception from it is not handled here and
                // ends the loop.
                var batch = provider.CreateBatch(handler.Name);
                try
                {
                    handler.Process(batch);
                    // Close runs after a successful Process. After a failure it runs only when the
                    // handler sets EraseBatchOnError. Dispose in finally runs every time.
                    batch.BatchReader.Close();
                }
                catch (Exception exception)
                {
                    HandleException(handler, exception);

                    if (handler.EraseBatchOnError)
                    {
                        batch.BatchReader.Close();
                    }
                }
                finally
                {
                    batch.BatchReader.Dispose();
                }
            }
        }

        private void HandleException(AuditDataHandler<T> handler, Exception exception)
        {
            Trace.TraceWarning("Error processing handler {0}: {1}", handler.GetType().Name, exception);
            if (_errorHandler != null)
                _errorHandler.HandleError(exception);
        }
    }
}
