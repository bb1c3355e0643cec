/*
 * A real-time variant of the group policy snapshot uploader container. It builds an analyzer
 * component for each scope, declines LTA uploads and returns no known or new snapshots. After each
 * run it records the latest session time among the scope results. It uses two sync policies: an
 * InitialExecutionSyncPolicy handed to the base class, and a SummaryExecutionSyncPolicy with a
 * fixed one-second wait that guards OnComponentsExecuted. When that second policy cannot
 * synchronize, the whole summary step is skipped for that run, including the base class's
 * handling.
 */
namespace Ellavan.ADA.GroupPolicy.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.ADA.Workflow.Common;
    using Ellavan.Auditing.Workflow;
    using Ellavan.ADA.Workflow;

    public class GpRealTimeContainerWorkflow : GpSnapshotUploaderContainerWorkflow
    {
        public new const string InstanceId = "GpRealTimeContainerWorkflow_1300CD9C-685D-4A6E-93D9-3E886A3C868A";

        /// <summary>
        /// Holds the constructor's waitTimeout argument, which is passed on as the timeout for each
        /// scope's analyzer component.
        /// </summary>
        private readonly TimeSpan analyzeTimeout;
        private readonly ExecutionSyncPolicy executionSyncPolicy;
        private readonly TimeSpan waitTimeout = TimeSpan.FromSeconds(1);

        public GpRealTimeContainerWorkflow(Guid containerId, string subsystem, TimeSpan waitTimeout)
            : base(containerId, subsystem, waitTimeout, new InitialExecutionSyncPolicy(InstanceId, containerId))
        {
            analyzeTimeout = waitTimeout;
            // The bare name waitTimeout in the body means the constructor parameter.
            // this.waitTimeout is the field, so the summary policy always waits one second,
            // whatever timeout the caller passes.
            executionSyncPolicy = new SummaryExecutionSyncPolicy(InstanceId, containerId, this.waitTimeout, false);
        }

        private ExecutionSyncPolicy GetExecutionSyncPolicy()
        {
            return executionSyncPolicy;
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            return GpWorkflowComponentsFactory.GetAnalyzerWorkflowComponent(scopeItem, CommonContainerConfiguration, analyzeTimeout);
        }

        protected override void LogStop()
        {
        }

        protected override void LogError(Exception e, string scopeName)
        {
            // Validation failures are dropped without logging. Every other exception goes to the
            // base logging.
            if (e is Ellavan.ADA.Common.Validation.ValidationFailedException)
                return;
            base.LogError(e, scopeName);
        }

        protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            // The finally disposes the policy only when synchronization succeeded. It releases the
            // policy even if saving the session time or the base handling throws.
            if (GetExecutionSyncPolicy().TrySynchonizeExecution())
            {
                try
                {
                    // The session time is set first, so CommonTimeOfSession is already updated
                    // when base.OnComponentsExecuted runs.
                    SaveSessionTime(results);
                    base.OnComponentsExecuted(results);
                }
                finally
                {
                    GetExecutionSyncPolicy().Dispose();
                }
            }
        }

        /// <summary>
        /// Real-time runs never upload LTA snapshots.
        /// </summary>
        protected override bool ShouldUploadLtaSnapshots
        {
            get { return false; }
        }

        /// <summary>
        /// Starts with no known repository snapshots, so GetNewSnapshots below has nothing to
        /// compare against.
        /// </summary>
        protected override Dictionary<string, Ellavan.ADA.Common.Snapshot.SnapshotInformation> InitializeSnapshots()
        {
            return new Dictionary<string, Ellavan.ADA.Common.Snapshot.SnapshotInformation>();
        }

        /// <summary>
        /// Always reports no new sessions, whatever the results contain.
        /// </summary>
        protected override List<Ellavan.ADA.Common.DBReporting.SessionInfo> GetNewSnapshots(Dictionary<string, Ellavan.ADA.Common.Snapshot.SnapshotInformation> lastRepositorySnapshots, IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            return new List<Ellavan.ADA.Common.DBReporting.SessionInfo>();
        }

        private void SaveSessionTime(IEnumerable<ScopeItemWorkflowExecutionResult> c)
        {
            CommonTimeOfSession = GetCommonTimeOfSession(c);
        }

        private DateTime GetCommonTimeOfSession(IEnumerable<ScopeItemWorkflowExecutionResult> c)
        {
            // Enumerable.Max throws InvalidOperationException on an empty sequence of DateTime, so
            // this step needs at least one result.
            var resultMax = c.Select(x => ReadCommonTime(x)).Max();
            // Example: results that read default, T1 and a later T2 give T2. If every result reads
            // default(DateTime), the previous CommonTimeOfSession is kept.
            if (resultMax != default(DateTime))
                return resultMax;
            return CommonTimeOfSession;
        }
    }
}
