/*
 * Runs a container-level workflow that starts one separate process per scope, wraps each process
 * with a tenant check, and uploads a state-in-time snapshot once every scope component has
 * finished with an Ok aggregate status. The constructor builds a named single-instance guard from
 * the base instance id and the container id, and TrySynchronizeExecution claims it before any work
 * runs. CreateWorkflowComponent passes the execution mode to each child process as an argument.
 * The event logger records the aggregated status before the upload is tried. Upload failures are
 * traced and logged as warnings instead of being rethrown.
 */
using Ellavan.Auditing.Workflow;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Ellavan.Auditing.Workflow.ComponentModel;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.ExchangeAuditServices.Validation;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.StateInTime;
using Ellavan.O365.ExchangeOnlineResources;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.ExchangeReportingLibrary
{
    public class StateInTimeContainerWorkflow : CommonExchangeOnlineContainerWorkflow
    {
        /// <summary>
        /// Used twice: once by the base workflow and once by every per-scope process component.
        /// </summary>
        private readonly TimeSpan waitTimeout;
        /// <summary>
        /// Sent to each child process as its text form through ToString, so the process sees a
        /// string, not the enum.
        /// </summary>
        private readonly ExecutionMode mode;

        /// <summary>
        /// The object allow only one instance of active container at the time.
        /// </summary>
        private SingleInstance singleInstance;

        public StateInTimeContainerWorkflow(Guid containerId, ExecutionMode mode, TimeSpan waitTimeout)
            : base(containerId, CollectorResources.InstanceNamePrefix, MessageResources.GetLabelText(), waitTimeout)
        {
            this.waitTimeout = waitTimeout;
            this.mode = mode;
            // Reads InstanceId, which the base constructor sets. The name therefore differs for
            // each instance prefix and container pair.
            this.singleInstance = new SingleInstance(string.Format(CollectorResources.ContainerWorkflowInstanceId, this.InstanceId, containerId));
        }

        protected override bool TrySynchronizeExecution()
        {
            Trace.TraceInformation(CollectorResources.TraceAcquireSingleWorkflowInstance + this.singleInstance.InstanceId + CollectorResources.TraceAcquireSingleWorkflowInstanceDelay);

            // Passes 0 as the wait argument. The boolean result is traced and then returned
            // unchanged to the base workflow.
            var result =  this.singleInstance.TryMakeSingleInstance(0);

            Trace.TraceInformation(string.Format(CollectorResources.TraceAcquireSingleWorkflowInstanceSuccessOrFailure, this.singleInstance.InstanceId, result));

            return result;
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scope)
        {
            // The repository paths come from the scope id and the short-term archive root. The
            // temporary result file is created under the managed object path.
            var repositoryPathManager = new RepositoryPathManager(scope.Id, CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);

            var params1 = ContainerWorkflowExecutionHelper.CreateProcessStartInfo(this.ContainerId, scope.Id, false);
            ContainerWorkflowExecutionHelper.AdjustProcessArguments(params1, this.mode.ToString());
            var process = new FileBasedWorkflowComponentWithResult(params1, Ellavan.Common.Services.IO.FileHelper.CreateTempFileName(repositoryPathManager.GetBaseManagedObjectPath()), scope.Id, this.waitTimeout, scope.Name);

            var accountTenantResolver = new AccountTenantResolver(repositoryPathManager.GetCollectorPath());
            // The scope id in "N" format is 32 hex digits with no hyphens. The tenant name comes
            // from the scope's account info.
            var tenantScopeValidator = new TenantScopeValidator(repositoryPathManager.GetCollectorPath(), scope.Id.ToString("N"), accountTenantResolver.GetTenantName(scope.AccountInfo));
            // The raw process is not returned. It is wrapped so that the tenant scope validator
            // applies to it.
            var watchdog = new ValidatedProcessWorkflowComponent(process, new List<IValidator> { tenantScopeValidator });

            return watchdog;
        }

        protected override void LogStart()
        {
            this.EventLogger.LogStart();
        }

        protected override void LogStop()
        {
            this.EventLogger.LogStop();
        }

        protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            // The aggregate status is logged first, so the event log reflects the component
            // results even when the upload below fails.
            var status = ComponentsExecutionResultHelper.AggregateResults(results).Status;
            this.EventLogger.UpdateStatus(WorkflowStatusConverter.GetLoggerStatus(status));
            try
            {
                if (status == WorkflowComponentStatus.Ok)
                {
                    // Runs only on Ok. A Warning or any other aggregate status skips the upload.
                    StateInTimeSnapshotUploadHelper.UploadSnapshot(this.CommonContainerConfiguration, ThreadPriority.Normal);
                }
            }
            catch (Exception ex)
            {
                // The full exception goes to the trace. The warning below carries only the
                // exception message, and nothing is rethrown.
                var errorMessage = string.Format(CollectorResources.FailedToUploadSnapshot, ex);
                Trace.TraceError(errorMessage);
                this.LogWarning(CollectorResources.SnapshotHasBeenCorruptedMessage + ex.Message, null);
            }

        }
    }
}
