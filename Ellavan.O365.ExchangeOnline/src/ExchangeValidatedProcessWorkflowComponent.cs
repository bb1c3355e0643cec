/*
 * Runs a validated process component but treats a missing Exchange account status as a warning.
 * That exception is traced and the component reports Completed instead of failing. Other
 * exceptions propagate from base.Run unchanged.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System.Diagnostics;
    using Ellavan.Auditing.Workflow;
    using Ellavan.Auditing.Workflow.ComponentModel;
    using Ellavan.Common.Services.Threading;
    using Ellavan.O365.ExchangeAuditServices.Validation;	

    internal class ExchangeValidatedProcessWorkflowComponent : ValidatedProcessWorkflowComponent
    {
        /// <summary>Lost from the tree: the base class's constructor.</summary>
        public ExchangeValidatedProcessWorkflowComponent(WorkflowComponent processComponent, System.Collections.Generic.List<Ellavan.Auditing.Workflow.Interfaces.IValidator> validatorsList)
            : base(processComponent, validatorsList)
        {
        }

        public override WorkflowComponentExecutionResult Run(ICancellationToken token)
        {
            // Completed is preset so that it becomes the result when the base run throws the
            // account-status exception before returning one.
            var componentExecutionResult = new WorkflowComponentExecutionResult()
            {
                Status = WorkflowComponentStatus.Completed
            };

            try
            {
                componentExecutionResult = base.Run(token);
            }
            catch (ExchangeAccountStatusNotFoundException ex)
            {
                Trace.TraceWarning(ex.Message);
            }

            return componentExecutionResult;
        }
    }
}
