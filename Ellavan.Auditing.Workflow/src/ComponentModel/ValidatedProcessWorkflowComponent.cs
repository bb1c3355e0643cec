/*
 * Wraps a component so that its validators run first through a ValidationManager, which is
 * disposed before the wrapped component starts. Run reads nothing back from Validate, so only an
 * exception from it keeps the wrapped component from running.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow.ComponentModel
{
    using Common.Services.Threading;
    using Interfaces;

    public class ValidatedProcessWorkflowComponent : WorkflowComponent
    {
        private WorkflowComponent _processComponent;
        private List<IValidator> _validatorsList;

        public ValidatedProcessWorkflowComponent(WorkflowComponent processComponent, List<IValidator> validatorsList)
        {
            _processComponent = processComponent;
            _validatorsList = validatorsList;
        }

        public override WorkflowComponentExecutionResult Run(ICancellationToken cancellationToken)
        {
            // This default, Completed with an empty description, is returned when there is no
            // component to run.
            WorkflowComponentExecutionResult result = new WorkflowComponentExecutionResult();
            result.Description = String.Empty;
            result.Status = WorkflowComponentStatus.Completed;

            using (ValidationManager validationManager = new ValidationManager(_validatorsList))
            {
                validationManager.Validate();
            }
            if (_processComponent != null)
            {
                // The component's own result replaces the default, even if that result is null.
                result = _processComponent?.Run(cancellationToken);
            }
            
            return result;
        }
    }
}
