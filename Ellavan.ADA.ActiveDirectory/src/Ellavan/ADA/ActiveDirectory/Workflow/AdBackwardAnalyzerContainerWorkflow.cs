/*
 * Runs the backward AD analyzer for a container under the Active Directory change subsystem, with
 * its status directory taken from the container id and that subsystem's id. Each scope item gets
 * the default upgrade-validation-based component with the given timeout. Stopping writes nothing
 * to the log, and validation failures are not logged as errors.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryModules;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Validation;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public class AdBackwardAnalyzerContainerWorkflow : AdContainerCommonWorkflow
    {
        /// <summary>
        /// Also passed to the base class; this copy is kept because CreateWorkflowComponent needs
        /// the timeout for every scope item.
        /// </summary>
        private readonly TimeSpan timeout;

        public AdBackwardAnalyzerContainerWorkflow(Guid containerId, string subsystemName, TimeSpan timeout)
            : base(
                containerId,
                new Guid(Resources.AuditCoreHelpersRes.ActiveDirectoryChangeSubsystem),
                subsystemName,
                RepositoryHelper.ConstructStatusDirectoryPath(
                    containerId,
                    new Guid(Resources.AuditCoreHelpersRes.ActiveDirectoryChangeSubsystem)),
                timeout)
        {
            this.timeout = timeout;
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            // The shared container configuration and the timeout are the same for every scope
            // item; only scopeItem changes.
            return WorkflowComponentsFactory.GetDefaultUpgradeValidationBasedComponent(scopeItem, CommonContainerConfiguration, timeout);
        }

        protected override void LogStop()
        {

        }

        protected override void LogError(Exception e, string scopeName)
        {
            // A ValidationFailedException returns early and never reaches the base error logging;
            // every other exception is passed on.
            if (e is ValidationFailedException)
            {
                return;
            }

            base.LogError(e, scopeName);
        }
    }
}
