using System;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    /// <summary>
    /// Represents Analyzer scope item initial execution.
    /// Initiates initial Analyzer components execution for execution by ScopeItemExecutor.
    /// </summary>
    public class AdInitialScopeItemWorkflow : AdCommonScopeItemExecutionManager
    {
        public AdInitialScopeItemWorkflow(Guid containerId, Guid scopeId, string errorFileName)
            : base(containerId, scopeId, errorFileName)
        {
        }

        /// <summary>
        /// Abstract method. Defines the way custom ExecutionManagers will create executors.
        /// </summary>
        /// <returns>
        /// New instance of custom executor.
        /// </returns>
        protected override SynchronizedExecutor CreateExecutor()
        {
            // The logger comes from the full-collection logger factory, tying this scope's initial
            // run to full-collection logging.
            var loggerFactory = new Ellavan.ADA.Workflow.FullCollectionScopeItemLoggerFactory(base.EventLogger, this.Configuration);

            // scopeItemId and errorFileName are inherited state; they must be set before the
            // executor is created.
            return new AdInitialWorkflowExecutor(scopeItemId, this.Configuration, loggerFactory.GetLoger(), errorFileName);
        }
    }
}
