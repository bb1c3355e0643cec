/*
 * Builds the executor for a state-in-time snapshot scope item from the container configuration,
 * the scope configuration and the event logger.
 */
using System;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Common.Services.Threading;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public class StateInTimeSnapScopeItemWorkflow : AdCommonScopeItemExecutionManager
    {
        public StateInTimeSnapScopeItemWorkflow(Guid containerId, Guid scopeId, string errorFileName)
            : base(containerId, scopeId, errorFileName)
        {
        }

        protected override SynchronizedExecutor CreateExecutor() => new StateInTimeSnapWorkflowExecutor(this.CommonContainerConfiguration, this.Configuration, this.EventLogger);
    }
}
