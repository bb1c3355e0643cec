/*
 * Runs a collection for a scope item behind a named single-instance lock, so that concurrent
 * commands for the same scope do not collect twice. The caller that gets the lock builds the
 * result with ScopeResultBuilder, appends it to the response and saves it to ResultStore under the
 * resolved scope name. A caller that does not get the lock waits on it and then reports whatever
 * result was saved. AppendResultNodes is shared with CommonSettingsCommandHandler, which reads the
 * same store.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services.Threading;
using Ellavan.CoreTransport.Services;
using Ellavan.O365.AzureActivityDataProvider;
using Ellavan.O365.AzureActivityDataProvider.Resources;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;

sealed class SingleInstanceCommandHandler : CommandHandler
{
    /// <summary>
    /// CommonSettingsCommandHandler reads from this same store, so changing the name here separates
    /// the two handlers' view of saved results.
    /// </summary>
    public static readonly string StoreName = $"{ActivityCollectionSettings.CachePrefix}_SnapshotCollectionReport";
    private static readonly string reportingComponentName = Texts.ReportType_ADChanges;

    private const string lockNameFormat = "Snapshot_{0}_{1}.Lock";

    protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
    {
        Trace.TraceInformation("Executing {0} command", command.Name);
        var commandParameters = new CommandParametersReader().Read(command);

        return CreateResponseInternal(commandParameters, cancellationToken);
    }

    private DataResponse CreateResponseInternal(CommonCommand csCommand, CancellationToken cancellationToken)
    {
        var processingResult = ACNodeFactory.CreateNode(KnownActions.ItemProcessed, KnownActions.Item);
        var cancellationTokenW = new CancellationTokenDotNetWrapper(cancellationToken);
        var commonSettings = CommonSettingsUpdaterAccumulated.CreateDefaultCommonSettings(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);
        var cacheProvider = new ResultStore(StoreName, commonSettings);
        var processorUtil = new ScopeNameResolver(csCommand.MonitoringPlan, commonSettings);
        var scopeItemSession = processorUtil.GetScopeName(csCommand.ScopeItem);

        // The lock name joins the report type text and the resolved scope name, so only commands
        // for the same scope contend for one lock.
        var instLockName = String.Format(lockNameFormat, reportingComponentName, scopeItemSession);
        var instance = new SingleInstance(instLockName);

        try
        {
            // Only the caller that succeeds here collects and saves; every other caller goes to
            // the branch that reads the saved status.
            if (instance.TryMakeSingleInstance(0))
            {
                var snapshotCollection = new ScopeResultBuilder(csCommand.MonitoringPlan, csCommand.ScopeItem, commonSettings, cancellationTokenW);
                var componentExecutionResult = snapshotCollection.GetExecutionResult();
                AppendResultNodes(processingResult, componentExecutionResult);
                cacheProvider.SaveStatus(scopeItemSession, componentExecutionResult);
            }
            else
            {
                // Waiting here, with a one-day limit, lets the lock holder finish first so the
                // status loaded next is the one it saved.
                instance.MakeSingleInstance(TimeSpan.FromDays(1));
                var componentExecutionResult = cacheProvider.LoadStatus(scopeItemSession);
                if (componentExecutionResult == null)
                    componentExecutionResult = ScopeResultBuilder.CreateFailedResult(csCommand.ScopeItem);
                AppendResultNodes(processingResult, componentExecutionResult);
            }
        }

        finally
        {
            // Running in finally means the lock object is disposed whether collection succeeds or
            // throws.
            instance.Dispose();
        }


        return new DataResponse(processingResult, false);
    }

    /// <summary>
    /// Adds two children in order: the converted execution result, then a node built from the
    /// result's service records.
    /// </summary>
    public static void AppendResultNodes(IACNode root, WorkflowComponentExecutionResult result)
    {
        var converter = new SnapshotCollectionResultConverter();
        var resultNode = converter.Convert(result);
        root.AddChild(resultNode);
        var serviceRecordsNode = ServiceRecordNodeConverter.ConvertToNode(result.ServiceRecords);
        root.AddChild(serviceRecordsNode);
    }
}
