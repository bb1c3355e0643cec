/*
 * Answers a command by building a result node and having ScopeItemHelper fill it with
 * item-duplicates data for the plan and scope item read from the command. The response always
 * reports that no more data follows, so the caller is never asked to run it again.
 */
using System.Diagnostics;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;

internal sealed class FallbackCommandHandler : CommandHandler
{
    public FallbackCommandHandler()
    {
        Trace.TraceInformation(AzureADBusinessLogicTexts.WCFServiceInstantiated);
    }

    protected override DataResponse CreateResponseCore(Command command, CancellationToken ct)
    {
        const string description = "AddReceiveCommandHandler: Request received for scope {0}";
        var args = new object[] { command.Name };
        // The command's name fills the {0} placeholder in the traced message.
        Trace.TraceInformation(description, args);

        var parametersReader = new CommandParametersReader();
        var parameters = parametersReader.Read(command);

        var response = PrepareAddReceiveResult(parameters);

        return response;
    }

    private DataResponse PrepareAddReceiveResult(CommonCommand command)
    {
        // The node is named by NamesProvider and described with the item-duplicates modification
        // text before the helper writes into it.
        var resultNode = ACNodeFactory.CreateNode(NamesProvider.ResultNodeName(),
            AzureADBusinessLogicTexts.ItemDuplicates_ModificationDescription);

        var node = resultNode;
        var monitoringPlanId = command.MonitoringPlan;
        var scopeItemId = command.ScopeItem;

        ScopeItemHelper.PrepareItemDuplicatesResponse(node, monitoringPlanId, scopeItemId);

        return new DataResponse(resultNode, moreData: false);
    }
}
