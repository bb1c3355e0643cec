/*
 * Runs one scope item of a container as a separate process and returns that process's outcome. It
 * builds the start info with the helper as a non-validation run, passing the status file path,
 * which is null when the shorter constructor was used. Any extra arguments are appended, and the
 * run is handed to a new ProcessWorkflowComponent with the same timeout and cancellation token.
 */
using Ellavan.Common.Services.Threading;
using System;

namespace Ellavan.Auditing.Workflow
{
    public class ScopeProcessWorkflowComponent : WorkflowComponent
    {
        private Guid containerId;
        private Guid scopeItemId;
        private string statusFilePath;
        private TimeSpan waitTimeout;
        private string additionalProcessArguments;

        public ScopeProcessWorkflowComponent(Guid containerId, Guid scopeItemId, TimeSpan waitTimeout, string additionalProcessArguments = null)
        {
            this.containerId = containerId;
            this.scopeItemId = scopeItemId;
            this.waitTimeout = waitTimeout;
            this.additionalProcessArguments = additionalProcessArguments;
        }

        public ScopeProcessWorkflowComponent(Guid containerId, Guid scopeItemId, string statusFilePath, 
                                             TimeSpan waitTimeout, string additionalProcessArguments = null)
            : this(containerId, scopeItemId, waitTimeout, additionalProcessArguments)
        {
            this.statusFilePath = statusFilePath;
        }

        public override WorkflowComponentExecutionResult Run(ICancellationToken cancellationToken)
        {
            var processStartInfo = ContainerWorkflowExecutionHelper.CreateProcessStartInfo(this.containerId, this.scopeItemId, validationRun: false, statusFilePath: statusFilePath);

            if (!string.IsNullOrEmpty(additionalProcessArguments))
            {
                // A single space separates the arguments, so base arguments "A" and extra "-x"
                // become "A -x".
                processStartInfo.Arguments += " " + additionalProcessArguments;
            }

            // A new component is built on every Run, so each call starts a fresh process.
            var processWorkflow = new ProcessWorkflowComponent(processStartInfo, this.waitTimeout);

            return processWorkflow.Run(cancellationToken);
        }
    }
}
