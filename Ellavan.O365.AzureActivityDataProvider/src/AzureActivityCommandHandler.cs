/*
 * Handles a command by reading its parameters, launching a container process for the configured
 * container and scope, and replying with that process's outcome. CreateResponseCore reads the
 * parameters, InvokeCommand gets a timeout from the Azure module settings, ProcessContainer runs
 * the process under that timeout, and HandleProcessResult writes the resulting status onto the
 * response node. Only the status reaches the reply, and a timeout becomes an Interrupted status
 * rather than an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureActivityDataProvider;
using Ellavan.O365.AzureActivityDataProvider.CoreTransport;
using Ellavan.O365.AzureServiceClient;

internal sealed class AzureActivityCommandHandler : Ellavan.Common.Messaging.CommandHandler
{
	public override Lifetime Lifetime
	{
		get { return Lifetime.Transient; }
	}

	protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
	{
		Trace.TraceInformation("Received 'Get Activities' command");

		var commandParametersReader = new CommandParametersReader();
		CommandParametersContainer commandParameters = commandParametersReader.ReadCommandParameters(command);

		return InvokeCommand(commandParameters);
	}

	private DataResponse InvokeCommand(CommandParametersContainer commandParameters)
	{
		TimeSpan timeout;
		// ApplyContainerThreadingSettings returns, through its out parameter, the timeout that
		// ProcessContainer hands to the process component.
		Ellavan.O365.AzureAd.Settings.AzureModuleSettingsManager.ApplyContainerThreadingSettings(out timeout);

		WorkflowComponentExecutionResult workflowComponentExecutionResult = ProcessContainer(commandParameters, timeout);

		IACNode response = ACNodeFactory.CreateNode(WorkflowComponentConstants.CommandElementNameNetExchangeAuditServiceResponse, ExecutionResultXmlTags.xmlTagWorkflowComponentResult);

		HandleProcessResult(response, workflowComponentExecutionResult);

		// The second argument is false, the same slot CommandGetServiceRecordsProcessor fills from
		// its more-data flag.
		return new DataResponse(response, false);
	}

	private static WorkflowComponentExecutionResult ProcessContainer(CommandParametersContainer commandParameters, TimeSpan timeout)
	{
		WorkflowComponentExecutionResult workflowComponentExecutionResult = new WorkflowComponentExecutionResult();

		Ellavan.O365.AzureAd.AzureAdSettings configuration = commandParameters.Configuration;

        // The executable path is the application base directory joined with
        // GeneralConstants.ContainerPath. The container id comes from AuditSystemSettings, which
        // must be an AuditSystemCommonSettings or the cast throws, and the scope id comes from
        // ScopeSettings.
        var containerWorkflowComponent = new ProcessWorkflowComponent(ContainerWorkflowExecutionHelper.CreateProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GeneralConstants.ContainerPath), ((Ellavan.AuditCoreHelpers.ConfigurationDataModel.AuditSystemCommonSettings)configuration.AuditSystemSettings).ContainerId, configuration.ScopeSettings.Id, null), timeout);
        try
        {
            // The component runs with a wrapper around CancellationToken.None, so only the
            // constructor's timeout bounds it.
            workflowComponentExecutionResult = containerWorkflowComponent.Run(new CancellationTokenDotNetWrapper(CancellationToken.None));
        }
        catch (TimeoutException)
        {
            // A TimeoutException becomes a result whose Status is Interrupted, so the caller still
            // builds a response node.
            workflowComponentExecutionResult = new WorkflowComponentExecutionResult() { Status = WorkflowComponentStatus.Interrupted };
        }

        return workflowComponentExecutionResult;
	}

	private static void HandleProcessResult(IACNode parentNode, WorkflowComponentExecutionResult containerWorkflowExecutionResult)
	{
		var resultNode = ACNodeFactory.CreateNode(WorkflowComponentConstants.NodeNameExecutionResult);
		// The status is stored as its enum name, for example "Interrupted" after a timeout.
		resultNode.SetAttribute(WorkflowComponentConstants.AttribNameWorkflowComponentStatus, containerWorkflowExecutionResult.Status.ToString());
		parentNode.AddChild(resultNode);
	}
}
