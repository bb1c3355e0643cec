using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    /// <summary>
    /// Builds the event-collection executor of one AD scope item (EventScopeItemExecutionManager): 026's
    /// EventWorkflowExecutor with both flags off, as GP's own event scope item manager builds it.
    /// </summary>
    internal sealed class WorkflowExecutorFactory
    {
        public SynchronizedExecutor CreateWorkflowExecutor(ActiveDirectoryCommonSettings configuration, DcOptionsContainer options, ILogger logger, string errorFileName = null)
        {
            return new EventWorkflowExecutor(configuration, options, logger,
                false, false, null, errorFileName);
        }
    }
}
