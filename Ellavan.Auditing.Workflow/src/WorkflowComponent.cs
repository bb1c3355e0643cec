/*
 * Base for components that WorkflowComponentExecutor runs in parallel. Each returns a result from
 * Run given a cancellation token, and carries a ComponentId that defaults to a new GUID string in
 * hyphenated form.
 */
using Ellavan.Common.Services.Threading;
using System;

namespace Ellavan.Auditing.Workflow
{
    public abstract class WorkflowComponent
    {
        private readonly string _componentId;

        protected WorkflowComponent()
        {
            _componentId = Guid.NewGuid().ToString();
        }

        protected WorkflowComponent(string componentId)
        {
            _componentId = componentId;
        }

        public string ComponentId
        {
            get { return _componentId; }
        }

        public abstract WorkflowComponentExecutionResult Run(ICancellationToken cancellationToken);
    }
}
