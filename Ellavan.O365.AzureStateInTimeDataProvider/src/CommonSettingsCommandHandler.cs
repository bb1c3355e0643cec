/*
 * Answers a command by reporting the most recently stored collection result for a scope item,
 * without running any collection itself. It resolves the scope name the same way
 * SingleInstanceCommandHandler does and reads from the store that handler saves to, so a result is
 * found only after that handler has saved one for the same scope.
 */
using System.Diagnostics;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Messaging;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;

sealed class CommonSettingsCommandHandler : CommandHandler
{
    protected override DataResponse CreateResponseCore(Command command, System.Threading.CancellationToken cancellationToken)
    {
        Trace.TraceInformation("Executing {0} command", command.Name);
        var commandParameters = new CommandParametersReader().Read(command);

        return CreateResponseInternal(commandParameters);
    }

    private DataResponse CreateResponseInternal(CommonCommand csCommand)
    {
        var root = ACNodeFactory.CreateNode(KnownActions.ItemProcessed, KnownActions.Item);
        var commonSettings = CommonSettingsUpdaterAccumulated.CreateDefaultCommonSettings(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);
        // Sharing StoreName with SingleInstanceCommandHandler is what lets this handler see the
        // results it saved.
        var cacheProvider = new ResultStore(SingleInstanceCommandHandler.StoreName, commonSettings);
        var processorUtil = new ScopeNameResolver(csCommand.MonitoringPlan, commonSettings);

        var scopeItem = processorUtil.GetScopeName(csCommand.ScopeItem);
        WorkflowComponentExecutionResult componentExecutionResult = null;
        componentExecutionResult = cacheProvider.LoadStatus(scopeItem);
        // A missing entry becomes a failed result for the unresolved scope item, so the response
        // still carries result nodes.
        if (componentExecutionResult == null)
            componentExecutionResult = ScopeResultBuilder.CreateFailedResult(csCommand.ScopeItem);
        SingleInstanceCommandHandler.AppendResultNodes(root, componentExecutionResult);

        return new DataResponse(root, false);
    }
}
