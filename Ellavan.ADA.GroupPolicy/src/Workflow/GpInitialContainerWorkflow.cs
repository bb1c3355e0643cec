/*
 * Runs the initial Group Policy workflow over the container's scope items and allows LTA and SIT
 * uploads only for some scopes. Those are the scopes that had no saved Group Policy settings when
 * their workflow component was created. CreateWorkflowComponent records those scope ids in a list
 * that both readiness checks consult. It must therefore run for a scope before that scope's result
 * is checked, or the upload is refused.
 */
using Ellavan.ADA.Common.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.Common.Settings;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpInitialContainerWorkflow : GpSnapshotUploaderContainerWorkflow
    {
        private readonly TimeSpan waitTimeout;
        /// <summary>
        /// Holds the ids of scopes that had no saved settings when their component was created; ids
        /// are only ever added.
        /// </summary>
        private List<Guid> existedSnapshotScopes = new List<Guid>();

        public GpInitialContainerWorkflow(Guid containerId, string subsystem, TimeSpan waitTimeout)
            : base(containerId, subsystem, waitTimeout,
            new InitialExecutionSyncPolicy(UntranslatableRes.GpInitialWorkflow, containerId))
        {
            this.waitTimeout = waitTimeout;
        }

        /// <summary>
        /// Empty override, so this class does nothing when the stop is logged.
        /// </summary>
        protected override void LogStop() { }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            // Only scopes without existing settings are recorded; the workflow component is built
            // the same way in both cases.
            if (!new GpInitialCompletionManager(CommonContainerConfiguration.CommonSettings).IsInitialCompeleted(scopeItem))
            {
                Trace.TraceInformation("GpInitialContainerWorkflow: " + scopeItem.Name + " contains no saved settings");
                existedSnapshotScopes.Add(scopeItem.Id);
            }
            return GpWorkflowComponentsFactory.GetInitialWorkflowComponent(scopeItem, CommonContainerConfiguration, waitTimeout);
        }

        protected override bool ReadyForLtaUpload(ScopeItemWorkflowExecutionResult result)
        {
            return IsInitialScope(result);
        }

        protected override bool ReadyForSitUpload(ScopeItemWorkflowExecutionResult result)
        {
            return IsInitialScope(result);
        }

        private bool IsInitialScope(ScopeItemWorkflowExecutionResult result)
        {
            return existedSnapshotScopes.Contains(result.ScopeItem.Id);
        }
    }
}
