/*
 * Runs the Exchange Online container workflow as a snapshot uploader with no workflow components
 * of its own. Its only work is uploading the state-in-time snapshot from the container
 * configuration in the OnComponentsExecuting hook. Freeware installations skip the upload. Upload
 * failures are logged as a warning instead of stopping the workflow.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeOnline.StateInTime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Auditing.Workflow.Extensions;

namespace Ellavan.O365.ExchangeOnline.Workflow.ExecutionManagers
{
    public class SnapshotUploaderContainerWorkflow : ExchangeOnlineContainerWokflow
    {
        /// <summary>
        /// Missing from the tree; 118's Program creates the workflow with the container id (as
        /// 102's SnapshotUploaderContainerWorkflow).
        /// </summary>
        public SnapshotUploaderContainerWorkflow(Guid containerId)
            : base(containerId, Resources.TechnicalResources.ExchangeOnlineSnapshotUploaderSybsystemName, Timeout)
        {
        }

        /// <summary>
        /// An empty dictionary means no components run, so the upload in OnComponentsExecuting is
        /// all this workflow does.
        /// </summary>
        protected override Dictionary<WorkflowComponent, ScopeCommonSettings> CreateWorkflowComponents()
        {
            return new Dictionary<WorkflowComponent, ScopeCommonSettings>();
        }

        protected override void OnComponentsExecuting()
        {
            if (IsFreeware)
            {
                return;
            }
            try
            {
                StateInTimeSnapshotUploadHelper.UploadSnapshot(this.CommonContainerConfiguration);
            }
            catch (Exception ex)
            {
                string errorMessage = $"Failed to upload SiT snapshot!\n{ex}";
                Trace.TraceError(errorMessage);
                // The trace gets the full exception text, while the warning carries only its
                // message. Nothing is rethrown.
                LogWarning($"Failed to upload state-in-time file: " + ex.Message, null);
            }
        }
    }
}
