/*
 * Runs the default upgrade-validation component for each scope item of an Active Directory
 * container, with quieter logging: stopping writes no log entry, and validation failures are not
 * reported as errors.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Validation;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public class DirSyncContainerWorkflow : AdContainerCommonWorkflow
    {
        private readonly TimeSpan _waitTimeout;

        public DirSyncContainerWorkflow(Guid containerId, string subsystemName, TimeSpan timeout)
            : base(containerId,
                  ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid,
                  subsystemName,
                  Common.Repository.RepositoryHelper.ConstructStatusDirectoryPath(containerId, ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid),
                  timeout)
        {
            _waitTimeout = timeout;
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            return WorkflowComponentsFactory.GetDefaultUpgradeValidationBasedComponent(scopeItem, CommonContainerConfiguration, _waitTimeout, null);
        }

        protected override void LogStop() { }

        /// <summary>
        /// ValidationFailedException is dropped silently; every other exception goes to the base
        /// logging together with the scope name.
        /// </summary>
        protected override void LogError(Exception e, string scopeName)
        {
            if (e is ValidationFailedException)
            {
                return;
            }

            base.LogError(e, scopeName);
        }
    }
}
