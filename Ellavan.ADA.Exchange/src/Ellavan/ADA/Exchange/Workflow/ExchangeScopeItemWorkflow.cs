/*
 * Regular-run manager for one Exchange scope item. Its executor is ExchangeWorkflowExecutor, given
 * the scope item id, the lazily loaded configuration, the event logger and the error file.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Exchange.Configuration;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Exchange.Workflow
{
    public class ExchangeScopeItemWorkflow : ExchCommonScopeItemExecutionManager
    {
        public ExchangeScopeItemWorkflow(System.Guid containerId, System.Guid scopeId, string errorFileName)
            : base(containerId, scopeId, errorFileName)
        {
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            return new ExchangeWorkflowExecutor(this.scopeItemId, this.Configuration, this.EventLogger, errorFileName);
        }
    }
}
