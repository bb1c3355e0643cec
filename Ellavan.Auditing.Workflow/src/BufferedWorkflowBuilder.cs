using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow
{
    using Common.Services;
    using Common.Services.IO;
    using ComponentModel;

    /// <summary>
    /// Generalizes building of a workflow which collects data and stores it into a buffer before using.
    /// </summary>
    /// <typeparam name="T">The type of the data collected.</typeparam>
    public abstract class BufferedWorkflowBuilder<T>
    {
        /// <summary>
        /// Provider and error handler may be null; the buffer is the only required dependency.
        /// </summary>
        protected BufferedWorkflowBuilder(IBuffer<T> buffer, IAuditDataProvider<T> provider = null, IWorkflowExceptionHandler errorHandler = null)
        {
            Provider = provider;
            Buffer = buffer;
            this.ErrorHandler = errorHandler;
        }

        protected IBuffer<T> Buffer { get; private set; }

        private IAuditDataProvider<T> Provider { get; set; }

        private IWorkflowExceptionHandler ErrorHandler { get; set; }

        /// <summary>
        /// Gets the list of handlers.
        /// </summary>
        public IList<AuditDataHandler<T>> Handlers { get; } = new List<AuditDataHandler<T>>();

        /// <summary>
        /// Creates the batch provider working over the buffer.
        /// </summary>
        /// <returns>The batch provider.</returns>
        protected virtual IAuditDataBatchProvider<T> CreateProvider(IAuditDataProvider<T> provider)
        {
            // The batch provider collects from the provider and stages items in the buffer before
            // handing out batches.
            return new AuditDataBatchProvider<T>(provider, Buffer);
        }

        /// <summary>
        /// Creates the data handlers conveyor.
        /// </summary>
        /// <returns>The data handlers conveyor.</returns>
        protected virtual IAuditDataConveyor<T> CreateConveyor(IEnumerable<AuditDataHandler<T>> auditDataHandlers)
        {
            // Handlers run in the order they appear in the list; the error handler decides how a
            // failing handler is treated.
            return new Conveyor<T>(auditDataHandlers, this.ErrorHandler);
        }

        /// <summary>
        /// Creates the workflow.
        /// </summary>
        /// <returns>The workflow.</returns>
        public virtual IWorkflow CreateWorkflow()
        {
            // Add all handlers before calling this, since the conveyor is built from the list at
            // this point.
            var workflow = new Workflow(false);

            var dataProvider = this.CreateProvider(this.Provider);

            IAuditDataConveyor<T> conveyor = this.CreateConveyor(this.Handlers);
            // One work item drives the whole pipeline: collect a batch, then pass it through the
            // conveyor.
            var processWorkItem = new ConveyorWorkItem<T>(
                dataProvider, 
                conveyor, 
                null);

            workflow.AddWorkItem(processWorkItem);
            return workflow;
        }
    }
}
