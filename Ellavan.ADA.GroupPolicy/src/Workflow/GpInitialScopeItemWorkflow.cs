/*
 * Creates the initial Group Policy executor for one scope item from its id, configuration, event
 * logger and error file name; the base gets no logger factory.
 */
using System;
using Ellavan.ADA.Common.Settings;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpInitialScopeItemWorkflow : GpCommonScopeItemExecutionManager
    {
        public GpInitialScopeItemWorkflow(Guid containerId, Guid scopeId, string errorFileName)
            : base(containerId, scopeId, errorFileName, null)
        {
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            return new GpInitialWorkflowExecutor(scopeItemId, Configuration, EventLogger, errorFileName);
        }
    }
}
