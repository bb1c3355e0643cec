/*
 * Runs the reporting workflow for a container. After its scope item workflows finish, it passes
 * their results to the shared handling and then synchronizes the Exchange Online snapshot
 * repository from the container configuration, tracing before and after the sync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeOnline;

namespace Ellavan.O365.ExchangeReportingLibrary
{
    public class ExchangeOnlineStateInTimeSummaryWorkflow : ReportingContainerWorkflow
    {
        public ExchangeOnlineStateInTimeSummaryWorkflow(Guid containerId, TimeSpan waitTimeout) : base(containerId, waitTimeout)
        {
            Trace.TraceInformation(Resources.StateInTimeWorkflowStartedMessage);
        }

        protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            OnComponentExecutedInternal(results);

            Trace.TraceInformation(Resources.StateInTimeSnapshotPreparingMessage);
            // The sync receives only the container configuration and not the results, so it runs
            // whatever the individual items reported.
            ExchangeOnlineSnapshotRepositoryHelper.Synchronize(CommonContainerConfiguration);
            Trace.TraceInformation(Resources.StateInTimeSnapshotCreatedMessage);
        }
    }
}
