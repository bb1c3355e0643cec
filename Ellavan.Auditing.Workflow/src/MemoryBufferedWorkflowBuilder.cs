using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Workflow
{
    /// <summary>
    /// Missing from the tree; written from its caller (102's initial summary workflow). Same as
    /// BinaryBufferedWorkflowBuilder, but the collected data is kept in memory, so there is no
    /// buffer file to clean up afterwards.
    /// </summary>
    /// <typeparam name="T">The type of the data collected.</typeparam>
    public class MemoryBufferedWorkflowBuilder<T> : BufferedWorkflowBuilder<T>
    {
        public MemoryBufferedWorkflowBuilder(IAuditDataProvider<T> provider = null, IWorkflowExceptionHandler errorHandler = null)
            : base(new MemoryBuffer<T>(), provider, errorHandler)
        {
        }
    }
}
