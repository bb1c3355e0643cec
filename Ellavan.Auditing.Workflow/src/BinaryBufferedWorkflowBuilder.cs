/*
 * Builds a workflow that buffers collected data in a binary file, runs the inherited buffered
 * workflow and then cleans up that buffer file. The first constructor also passes a context path
 * creator and an explicit BinarySerializer, while the others give BinaryBuffer only the file name.
 * CreateWorkflow wraps the base workflow and the cleanup workflow in one composite.
 */
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Workflow
{
    /// <summary>
    /// Generalizes building of a workflow which collects data and stores it into a disk.
    /// </summary>
    /// <typeparam name="T">The type of the data collected.</typeparam>
    public class BinaryBufferedWorkflowBuilder<T> : BufferedWorkflowBuilder<T>
    {
        private readonly string bufferFileName;

        public BinaryBufferedWorkflowBuilder(string bufferFileName, IBufferContextPathCreator contextPathCreator, IAuditDataProvider<T> provider = null, IWorkflowExceptionHandler errorHandler = null)
            : base(new BinaryBuffer<T>(bufferFileName, contextPathCreator, new BinarySerializer<T>()), provider, errorHandler)
        {
            this.bufferFileName = bufferFileName;
        }

        public BinaryBufferedWorkflowBuilder(string bufferFileName, IAuditDataProvider<T> provider = null, IWorkflowExceptionHandler errorHandler = null)
            : base(new BinaryBuffer<T>(bufferFileName), provider, errorHandler)
        {
            this.bufferFileName = bufferFileName;
        }

        public BinaryBufferedWorkflowBuilder(string bufferFileName, IWorkflowExceptionHandler errorHandler = null)
            : base(new BinaryBuffer<T>(bufferFileName), null, errorHandler)
        {
            this.bufferFileName = bufferFileName;
        }

        public override IWorkflow CreateWorkflow()
        {
            var baseWorkflow = base.CreateWorkflow();
            // The cast holds because every constructor passes a BinaryBuffer<T> to the base class.
            var cleanupWorkflow = new Workflow(new BufferCleanupWorkItem<T>((BinaryBuffer<T>)Buffer, bufferFileName), true);

            var resultingWorkflow = new CompositeWorkflow();

            resultingWorkflow.AddWorkflow(baseWorkflow);
            // The cleanup workflow is added after the base workflow, so it comes second in the
            // composite.
            resultingWorkflow.AddWorkflow(cleanupWorkflow);

            return resultingWorkflow;
        }
    }
}
