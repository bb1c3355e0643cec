using System;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Validation;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    /// <summary>
    /// Provides workflow for container(scope) real-time monitoring.
    /// </summary>
    public class AdRealTimeContainerWorkflow : AdContainerCommonWorkflow
    {
        private readonly TimeSpan _waitTimeout;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdRealTimeContainerWorkflow"/> class.
        /// </summary>
        /// <param name="containerId">Identifier of the container that the workflow is assosiated with.</param>
        /// <param name="subsystem">The subsystem.</param>
        /// <param name="waitTimeout">The timeout to wait for initial IHC.</param>
        public AdRealTimeContainerWorkflow(Guid containerId, string subsystem, TimeSpan waitTimeout) :
            base(containerId, Guid.Parse(ResourceStrings.GetString(536772591)), subsystem, RepositoryHelper.ConstructStatusDirectoryPath(containerId, Guid.Parse(ResourceStrings.GetString(536772591))), waitTimeout)
        {
            // Kept so every scope component gets the same wait for the initial run.
            _waitTimeout = waitTimeout;
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            // Real-time runs use the analyzer component and do no initial archiving.
            var workflowComponent = AdWorkflowComponentsFactory.GetAnalyzerWorkflowComponent(scopeItem, CommonContainerConfiguration, _waitTimeout);

            return workflowComponent;
        }

        /// <summary>
        /// Left empty so stopping this workflow writes nothing to the log.
        /// </summary>
        protected override void LogStop()
        {

        }

        protected override void LogError(Exception e, string scopeName)
        {
            // Validation failures are not logged as errors; all other exceptions go to the base
            // logging.
            if (e is ValidationFailedException)
                return;

            base.LogError(e, scopeName);
        }
    }
}
