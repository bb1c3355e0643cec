/*
 * Runs the monitoring-plan workflow in a separate container executable and collects its outcome
 * over an IPC channel. GetExecutionResult finds the executable next to the entry assembly, adds a
 * channel file under the plan's managed-object path to the process arguments, opens a status
 * server on that file, runs the process and then reads the status back. If no status arrives,
 * CreateFailedResult supplies a Failed result.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services.Threading;
using System;
using System.IO;
using System.Reflection;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Settings;
using Ellavan.O365.AzureAd.Snapshot;

internal sealed class ScopeResultBuilder : ExecutionResultProvider
{
    private readonly Guid _azureAdGuid;
    private readonly Guid _monitoringPlanGuid;
    private readonly CommonSettings _commonSettings;
    private readonly ICancellationToken _cancellationToken;

    public ScopeResultBuilder(Guid azureAdGuid,
        Guid monitoringPlanGuid,
        CommonSettings commonSettings,
        ICancellationToken cancellationToken)
    {
        _commonSettings = commonSettings;

        _azureAdGuid = azureAdGuid;
        _monitoringPlanGuid = monitoringPlanGuid;
        _cancellationToken = cancellationToken;
    }

    public override WorkflowComponentExecutionResult GetExecutionResult()
    {
        var pathToContainerExe = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), AzureModuleSettingsManager.ContainerExeFilename);

        // Besides applying the threading settings, this call returns the timeout that is handed to
        // the process component below.
        AzureModuleSettingsManager.ApplyContainerThreadingSettings(out var ipcWorkflowResultTimeout);

        var containerStartInfo = ContainerWorkflowExecutionHelper.CreateProcessStartInfo(pathToContainerExe, _azureAdGuid, _monitoringPlanGuid, null);
        var component = new ProcessWorkflowComponent(containerStartInfo, ipcWorkflowResultTimeout);

        // The temp file name serves as the channel name. It goes into the container's arguments
        // and is also used to open the status server, so both sides use the same name.
        var fileName = FileHelper.CreateTempFileName(new SnapshotRepositoryPathManager(_monitoringPlanGuid, _commonSettings.AuditArchive.ShortTermArchivePath, new AzureAdScopeNamingHandlerExternal(_commonSettings.AuditArchive.ShortTermArchivePath)).GetManagedObjectPath());

        containerStartInfo.Arguments = containerStartInfo.Arguments + WorkflowComponentParameters.IpcEventChannel + fileName + WorkflowComponentParameters.QuotationMark;
        // The directory must exist before the status server opens on the file inside it.
        FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(fileName));

        WorkflowComponentExecutionResult result;
        using (var serverToRecieveWorkflowResult = new IpcWorkflowResultStatusServer(fileName, _monitoringPlanGuid.ToString()))
        {
            // The connection is opened before the process runs, so the server is already listening
            // when the container reports.
            serverToRecieveWorkflowResult.OpenConnection();

            component.Run(_cancellationToken);
            // The early return happens inside the using block, so the status server is still
            // disposed on the failure path.
            if (!serverToRecieveWorkflowResult.TryGetStatus(out result))
            {
                result = CreateFailedResult(_monitoringPlanGuid);

                System.Diagnostics.Trace.TraceWarning("ContainerExeWorkflowComponent returned result is not recieved. Having: " + result);
                return result;
            }

            System.Diagnostics.Trace.TraceInformation("ContainerExeWorkflowComponent returned result. Having: " + result);
        }

        return result;
    }

    /// <summary>
    /// The failure description includes the plan GUID so that the matching registry setting can be
    /// looked up.
    /// </summary>
    public static WorkflowComponentExecutionResult CreateFailedResult(Guid monitoringPlanGuid)
    {
        return new WorkflowComponentExecutionResult
        {
            Status = WorkflowComponentStatus.Failed,
            Description = "Process cannot be started. Can be caused by issue with not enough rigths to start process under current session or in domain. See IpcEventChannelGenerationGuid registry setting for monitoring plan " + monitoringPlanGuid.ToString() + " to check whether this event channel job was run at least once."
        };

    }
}
