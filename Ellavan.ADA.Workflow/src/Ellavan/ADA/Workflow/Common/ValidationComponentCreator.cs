/*
 * Decorates another component creator: when validationSettingsProvider returns false, the created
 * component is wrapped in a ValidatedProcessWorkflowComponent with the validators; when it returns
 * true, the inner component is returned as is.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.ComponentModel;
using Ellavan.Auditing.Workflow.Interfaces;

namespace Ellavan.ADA.Workflow.Common
{
    public class ValidationComponentCreator : IWorkflowComponentCreator
    {
        public ValidationComponentCreator(List<IValidator> validators, Func<bool> validationSettingsProvider, IWorkflowComponentCreator creator)
        {
            this.validators = validators;
            this.validationSettingsProvider = validationSettingsProvider;
            this.creator = creator;
        }

        public WorkflowComponent Create()
        {
            // The provider is called on every Create, so a changed setting takes effect on the
            // next component.
            if (!validationSettingsProvider())
            {
                WorkflowComponent result = creator != null ? creator.Create() : null;
                return new ValidatedProcessWorkflowComponent(result, validators);
            }

            return creator?.Create();
        }

        private readonly List<IValidator> validators;

        private readonly Func<bool> validationSettingsProvider;

        private readonly IWorkflowComponentCreator creator;
    }
}
