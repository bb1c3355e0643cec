/*
 * Expands one SharePoint audit record into a lazy sequence of audit nodes. ActivityRecordBuilder
 * turns the record into activity records, and one shared RecordNodeBuilder is given each record's
 * time and content before it creates that record's node. Because this is an iterator, no work is
 * done until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.AuditArchive;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Core.AuditArchive.Models;
using Ellavan.Spa.Common.UserAgent.Interfaces;

/// <summary>Contains SharePoint audit record processing methods.</summary>
internal static class AuditNodeFactory
{
    public static IEnumerable<IACNode> CreateAuditNodes(
        this AuditRecord source,
        Guid agentId,
        IManagedObject managedObject,
        string category,
        string action,
        RecordNodeBuilder nodeBuilder,
        IUserAgentProcessor<string> userAgentConverter,
        SharePointServiceProvider serviceProvider)
    {
        IEnumerable<ActivityRecord> interactions = CreateInteractions(source, agentId, managedObject, category, action, userAgentConverter, serviceProvider);

        foreach (var interaction in interactions)
        {
            // Create reads the builder's current state, so the time and record must be set on it
            // first.
            nodeBuilder.NodeTime = interaction.Time;
            nodeBuilder.ActivityRecord = interaction;

            yield return nodeBuilder.Create();
        }
    }

    private static IEnumerable<ActivityRecord> CreateInteractions(
        AuditRecord source,
        Guid agentId,
        IManagedObject managedObject,
        string category,
        string action,
        IUserAgentProcessor<string> userAgentConverter, SharePointServiceProvider serviceProvider)
    {
        // Source has to be set before Create, which is why it is given in the object initializer.
        return new ActivityRecordBuilder(agentId, managedObject, category, action, userAgentConverter, serviceProvider) { Source = source }.Create();
    }

}
