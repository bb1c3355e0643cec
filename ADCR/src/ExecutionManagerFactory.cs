// Written from its caller (Program.RunTask, container run): the scheduled container workflow of the
// audited system the mediator was started for. Which workflows these are is not in the tree
// (inferred from the scope-item workflows Program picks: Exchange's for the AD id, GP's for GP).
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.Exchange.Workflow;
using Ellavan.ADA.GroupPolicy;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.Auditing.Workflow;

internal static class ExecutionManagerFactory
{
	public static IExecutionManager GetScheduledExecutionManager(AdArguments arguments, TimeSpan timeout)
	{
		if (arguments.AuditSystemId.Equals(ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid))
		{
			// The Exchange container takes its audited system id as the subsystem text.
			return new ExchSummaryContainerWorkflow(arguments.ContainerId, arguments.AuditSystemId.ToString(), timeout);
		}
		if (arguments.AuditSystemId.Equals(GroupPolicySettings.GroupPolicyAuditedSystemGuid))
		{
			return new GpSummaryContainerWorkflow(arguments.ContainerId, AppDomain.CurrentDomain.FriendlyName, timeout, arguments.DataCollectionType);
		}
		throw new ArgumentException("Audited system GUID is unknown");
	}
}
