/*
 * Base container workflow for reporting that records each scope item's first successful collection
 * and uploads a state-in-time snapshot after a run. Subclasses supply the components. After each
 * component runs, OnComponentExecuted marks that scope item's initial collection as complete.
 * After all components have run, OnComponentsExecuted uploads the snapshot for the container
 * configuration. The completion manager is built once in the constructor from the container's
 * common settings and is shared by every callback.
 */
using System;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.Reporting;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAd.StateInTime;

namespace Ellavan.O365.AzureAd.Workflow
{
    public abstract class ReportingContainerWorkflow : AzureAdContainerWorkflow
    {
        private readonly AzureAdInitialCompletionManager _completionManager;

        protected AzureAdInitialCompletionManager CompletionManager
        {
            get { return _completionManager; }
        }

        /// <summary>
        /// Hides the base class InstanceId with its own fixed identifier; code that reads
        /// InstanceId through the base type still gets the base value.
        /// </summary>
        public new const string InstanceId = "AzureAdSummaryContainerWorkflow_DBAC06B4-B1DC-469D-87B6-5247CD6FADBE";

        protected ReportingContainerWorkflow(Guid containerId, string subsystemName, TimeSpan waitTimeout)
            : base(containerId, subsystemName, waitTimeout)
        {
            _completionManager = new AzureAdInitialCompletionManager(CommonContainerConfiguration.CommonSettings);
        }

        /// <summary>
        /// Sealed so subclasses keep this rule: a result counts only when its status is Completed
        /// or CompletedPartially, and SetInitialCompleted is called only when the item is not
        /// already marked, so later runs leave the mark as it is.
        /// </summary>
        protected sealed override void OnComponentExecuted(ScopeItemWorkflowExecutionResult result)
        {
            if ((result.ExecutionResult.Status == WorkflowComponentStatus.Completed ||
                 result.ExecutionResult.Status == WorkflowComponentStatus.CompletedPartially) &&
                !CompletionManager.IsInitialCompeleted(result.ScopeItem))
            {
                CompletionManager.SetInitialCompleted(result.ScopeItem);
            }
        }

        protected override void OnComponentsExecuted(
            System.Collections.Generic.IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            // Upload errors are caught so they do not fail the container run; they become a
            // warning made of resource text plus the exception message, and a trace error with the
            // full exception.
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

        protected override void LogStart()
        {
            EventLogger.LogStart();
        }

        protected override void LogStop()
        {
            EventLogger.LogStop();
        }
    }
}
