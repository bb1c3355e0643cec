/*
 * Initial-run manager for one Exchange scope item. Its executor is ExchangeWorkflowExecutor2,
 * given the scope item id, the lazily loaded Exchange configuration, the event logger and the
 * error file name.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Exchange.Configuration;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Exchange.Workflow
{
    public class ExchangeInitialScopeItemWorkflow : ExchCommonScopeItemExecutionManager
    {
        public ExchangeInitialScopeItemWorkflow(System.Guid containerId, System.Guid scopeId, string errorFileName)
            : base(containerId, scopeId, errorFileName)
        {
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            return new ExchangeWorkflowExecutor2(this.scopeItemId, this.Configuration, this.EventLogger, errorFileName);
        }
    }
}
