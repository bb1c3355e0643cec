/*
 * Builds a request node tree from risk results and sends it through a service client, tracing both
 * the built tree and the response. SendReport calls BuildReport, which makes a root node holding
 * one results node tagged with the instance id, then adds one child per result from
 * BuildResultNode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Time;

internal sealed class RiskReportSender
{
	private readonly Guid instanceId;

	public RiskReportSender(Guid instanceId)
	{
		this.instanceId = instanceId;
	}

	public void SendReport(IEnumerable<RiskResult> results)
	{
		var request = BuildReport(results);
		// The using block disposes the client after the single request, even if ProcessRequest
		// throws.
		using (var client = CServiceClient.OpenACService("AcSitServiceWorkflowAgent"))
		{
			var response = client.ProcessRequest(request);
			Trace.TraceInformation("[Data Risk Agent]: AC_Request_Handling responded = " + response.ToStringPresentation(true));
		}
	}

	public IACNode BuildReport(IEnumerable<RiskResult> results)
	{
		var root = ACNodeFactory.CreateNode("AC_Request_Processing");
		var resultsNode = ACNodeFactory.CreateNode("CS_ADA_RiskAssessment", "CS_ADA_RiskAssessment_Results");
		resultsNode.SetAttribute("instanceId", instanceId);
		root.AddChild(resultsNode);
		foreach (var result in results)
		{
			var resultNode = BuildResultNode(result);
			resultsNode.AddChild(resultNode);
		}
		Trace.TraceInformation("[Data Risk Agent]: AcNode converted: " + root.ToStringPresentation(true));
		return root;
	}

	public static IACNode BuildResultNode(RiskResult result)
	{
		var node = ACNodeFactory.CreateNode(result.Name);
		node.SetAttribute("RiskValue", result.Value);
		// MaxValue is added only when zero or greater, so a value such as -1 leaves the attribute
		// off the node.
		if (result.MaxValue >= 0)
		{
			node.SetAttribute("MaxValue", result.MaxValue);
		}
		node.SetAttribute("CollectionTime", DateTimeFunctions.DateTimeToIso8601String(result.CollectionTime));
		return node;
	}
}
