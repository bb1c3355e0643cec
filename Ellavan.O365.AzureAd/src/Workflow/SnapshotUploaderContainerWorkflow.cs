/*
 * Container workflow that runs no components and exists only to upload the state-in-time snapshot
 * before its empty component pass. Freeware installs skip the upload. Upload errors are logged as
 * a warning and a trace error and do not stop the workflow.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.AzureAd.StateInTime;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class SnapshotUploaderContainerWorkflow : AzureAdContainerWorkflow
    {
        public SnapshotUploaderContainerWorkflow(Guid containerId)
            : base(containerId, Resources.TechnicalResources.AzureAdSitUploadWorkflowSubsystem, Timeout)
        {
        }

        /// <summary>
        /// An empty dictionary means no scope item components run, so the upload in
        /// OnComponentsExecuting is the only work.
        /// </summary>
        protected override Dictionary<WorkflowComponent, ScopeCommonSettings> CreateWorkflowComponents()
        {
            return new Dictionary<WorkflowComponent, ScopeCommonSettings>();
        }

        protected override void OnComponentsExecuting()
        {
            if (IsFreeware)
                return;

            try
            {
                StateInTimeSnapshotUploadHelper.UploadSnapshot(CommonContainerConfiguration);
            }
            catch (Exception ex)
            {
                string msg = string.Format(Resources.Resources.StateInTimeDBUploadErrorFormat, ex);
                LogWarning(Resources.Resources.StateInTimeDbWarning + ex.Message);
                System.Diagnostics.Trace.TraceError(msg);
            }
        }
    }
}
