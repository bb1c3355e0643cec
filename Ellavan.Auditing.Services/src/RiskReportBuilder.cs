/*
 * Turns risk results into an audit node tree: a RiskAssessmentEvent root holding one instance node
 * tagged with the server id, which holds one child per result, and traces the finished tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.AuditCore;
using Ellavan.Auditing.Services.Counters;
using Ellavan.Common.Services.Time;

internal static class RiskReportBuilder
{
    internal static IACNode BuildReportNode(Guid serverId, Guid instanceId, IEnumerable<RiskResult> riskResults)
    {
        IACNode node = ACNodeFactory.CreateNode("RiskAssessmentEvent");

        IACNode instanceNode = ACNodeFactory.CreateNode(instanceId.ToString(), "InstanceId");

        instanceNode.SetAttribute("ServerId", serverId.ToString());

        node.AddChild(instanceNode);

        foreach (RiskResult riskResult in riskResults)
        {
            IACNode riskNode = BuildRiskNode(riskResult);

            instanceNode.AddChild(riskNode);
        }

        // Logs the whole tree before returning it.
        Trace.TraceInformation("Risk Analysis Counter Collected Event: " + node.ToStringPresentation(true));

        return node;
    }

    private static IACNode BuildRiskNode(RiskResult riskResult)
    {
        IACNode node = ACNodeFactory.CreateNode(riskResult.Name);

        node.SetAttribute("Value", riskResult.Value);
        // A negative MaxValue is omitted, so 0 is written but -1 is not.
        if (riskResult.MaxValue >= 0)
            node.SetAttribute("MaxValue", riskResult.MaxValue);
        // Collection time is written as an ISO 8601 string.
        node.SetAttribute("CollectionTime", DateTimeFunctions.DateTimeToIso8601String(riskResult.CollectionTime));

        return node;
    }
}
