using Ellavan.ADA.Common;
using Ellavan.ADA.Exchange.Configuration;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Exchange.Workflow
{
    /// <summary>
    /// Regular per-item collection using the standard Exchange executor.
    /// </summary>
    public class ExchangeScopeItemWorkflow : ExchCommonScopeItemExecutionManager
    {
        protected override SynchronizedExecutor CreateExecutor()
        {
            return new ExchangeWorkflowExecutor(this.scopeItemId, this.Configuration, this.EventLogger, errorFileName);
        }
    }
}
