/*
 * Container-level workflow for directory-sync collection of Group Policy. It builds its status
 * directory path from the container id and the Group Policy audited-system GUID. For each scope it
 * creates a component from GpWorkflowComponentsFactory using the constructor's timeout. It does
 * not log stopping, and it does not log validation failures.
 */
using System;

using Ellavan.Auditing.Events.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore.Node.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Resources.Localization;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCore.Services.LogUtilities.InternalExceptionHandling;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common.Validation;
using Ellavan.ADA.Common.Reporting.Impl;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpDirSyncContainerWorkflow
        : AdContainerCommonWorkflow
    {
        /// <summary>
        /// Kept for CreateWorkflowComponent; the same value also goes to the base.
        /// </summary>
        private readonly TimeSpan timeout;

        public GpDirSyncContainerWorkflow(Guid containerId, string subsystemName,
            TimeSpan timeout)
            : base(
                containerId, GroupPolicySettings.GroupPolicyAuditedSystemGuid, subsystemName,
                RepositoryHelper.ConstructStatusDirectoryPath(containerId, GroupPolicySettings.GroupPolicyAuditedSystemGuid),
                timeout)
        {
            this.timeout = timeout;
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            return GpWorkflowComponentsFactory.GetDefaultUpgradeValidationBasedComponent(
                scopeItem, this.CommonContainerConfiguration, this.timeout);
        }

        /// <summary>
        /// Empty override, so no stop entry is written for this workflow.
        /// </summary>
        protected override void LogStop()
        {
        }

        /// <summary>
        /// ValidationFailedException is dropped here without logging; every other exception goes to
        /// the base logger.
        /// </summary>
        protected override void LogError(Exception e, string scopeName)
        {
            if (e is ValidationFailedException)
                return;

            base.LogError(e, scopeName);
        }
    }
}
