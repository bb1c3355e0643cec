/*
 * Saves and loads one workflow component's execution result per scope as a status file, converting
 * between WorkflowComponentExecutionResult and ComponentStatus in both directions. The status
 * directory is resolved once from the short-term archive path. Each scope's file path is built
 * from that directory, the scope id and the component id. A result saved with SaveStatus is read
 * back by LoadStatus with its status, description, time and service records.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.ComponentStatus;
using Ellavan.O365.AzureAd;

internal sealed class ResultStore
{
    private readonly string _componentId;
    private readonly string _statusDirectoryPath;
    private readonly CommonSettings _commonSettings;

    public ResultStore(string componentId, CommonSettings commonSettings)
    {
        _componentId = componentId;
        _commonSettings = commonSettings;

        // Resolved once here, so a change to the archive path in the settings after construction
        // is not seen by this instance.
        RepositoryAzureAdPathManager pathManager = new RepositoryAzureAdPathManager(_commonSettings.AuditArchive.ShortTermArchivePath);
        _statusDirectoryPath = pathManager.GetStatusDirectoryPath();
    }
    
    public void SaveStatus(string scopeId, WorkflowComponentExecutionResult result)
    {
        var path = GetStatusFilePathForScope(scopeId);
        var statusDescription = $"Setting status for scope: {scopeId}, path: {path}.";
        Trace.TraceInformation(statusDescription);

        // The component id is stamped from this store, not taken from the result.
        var componentStatus = new ComponentStatus
        {
            ComponentId = _componentId,
            State = WorkflowComponentStatusConverter.Convert(result.Status),
            Description = result.Description,
            CreationTime = result.Time
        };
        
        // Null service records are skipped, so a result without any still saves.
        if (result.ServiceRecords != null)
        {
            componentStatus.ServiceRecords.AddRange(result.ServiceRecords);
        }

        StreamComponentStatusHelper.SetStatus(path, componentStatus);
    }
    
    public WorkflowComponentExecutionResult LoadStatus(string scopeId)
    {
        var path = GetStatusFilePathForScope(scopeId);

        // A missing file returns null, which callers can read as no status saved yet for this
        // scope.
        if (!File.Exists(path))
        {
            return null;
        }

        var componentStatus = StreamComponentStatusHelper.GetStatus(path);

        WorkflowComponentExecutionResult result = new WorkflowComponentExecutionResult
        {
            Status = WorkflowComponentStatusConverter.Convert(componentStatus.State),
            Description = componentStatus.Description,
            Time = componentStatus.CreationTime,
            ServiceRecords = new List<ServiceRecord>()
        };

        if (componentStatus.ServiceRecords != null)
        {
            result.ServiceRecords.AddRange(componentStatus.ServiceRecords);
        }

        return result;
    }
    
    private string GetStatusFilePathForScope(string scopeId)
    {
        return ComponentStatusPathManager.GetScopeStatusFilePath(_statusDirectoryPath, scopeId, _componentId);
    }
}
