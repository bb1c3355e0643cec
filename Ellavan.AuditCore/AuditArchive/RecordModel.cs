// Part of Ellavan.AuditCore, missing from the tree and written from its callers (157 UAVR
// ActivityRecordsUploader): the rest of an activity record (who, where, what, details) and the
// builders of the record and shared nodes that the audit archive writer stores.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;

namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IReadOnlyRecordDetails
    {
        IEnumerable<PropertyValue> Properties { get; }

        IEnumerable<PropertyNameValue> NameValueProperties { get; }

        // The changes a record carries (120 SharePoint Online activity records; see RecordChanges.cs).
        IEnumerable<PropertyChange> Changes { get; }
        IEnumerable<PropertyMultipleChange> MultipleChanges { get; }
        IEnumerable<PropertyNameChange> NameChanges { get; }
        IEnumerable<AttemptPropertyChange> AttemptChanges { get; }
        IEnumerable<DynamicPropertyChange> DynamicChanges { get; }
        IEnumerable<PropertyErrorCauseMessage> ErrorCauseMessages { get; }
    }
}

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class Account
    {
        public string Name { get; set; }
    }

    public class NetworkInfo
    {
        public string Workstation { get; set; }
        public string MacAddress { get; set; }
    }

    public class PropertyValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class PropertyNameValue
    {
        public string InternalName { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class RecordDetails : IReadOnlyRecordDetails
    {
        public IEnumerable<PropertyValue> Properties { get; set; }

        public IEnumerable<PropertyNameValue> NameValueProperties { get; set; }

        public IEnumerable<PropertyChange> Changes { get; set; }
        public IEnumerable<PropertyMultipleChange> MultipleChanges { get; set; }
        public IEnumerable<PropertyNameChange> NameChanges { get; set; }
        public IEnumerable<AttemptPropertyChange> AttemptChanges { get; set; }
        public IEnumerable<DynamicPropertyChange> DynamicChanges { get; set; }
        public IEnumerable<PropertyErrorCauseMessage> ErrorCauseMessages { get; set; }
    }

    public partial class ActivityRecord
    {
        public Account Account { get; set; }
        public Guid CorrelationId { get; set; }
        public IReadOnlyRecordDetails Details { get; set; }
        public IEnumerable<NetworkInfo> NetworkInfoItems { get; set; }
        public string ObjectPath { get; set; }
        public string ObjectType { get; set; }
        public string Where { get; set; }
        public string AuditItemValue { get; set; }
        public string AuditItemType { get; set; }
        /// <summary>How many like events a record stands for (152's merged SQL trace events).</summary>
        public int MatchedRecordsCount { get; set; }
    }
}

namespace Ellavan.Common.AuditCore.AuditArchive
{
    /// <summary>Creates the nodes of archive records.</summary>
    public class NodeFactory : ICreationPolicy<IACNode>
    {
        public IACNode CreateNode(string name, string nodeType) => ACNodeFactory.CreateNode(name, nodeType);

        public IACNode Create() => ACNodeFactory.CreateNode();
    }

    /// <summary>A shared record: data that many activity records refer to by its ReferenceId.</summary>
    public class SharedNodeBuilder
    {
        readonly NodeFactory nodeFactory;

        public SharedNodeBuilder(NodeFactory nodeFactory)
        {
            this.nodeFactory = nodeFactory;
        }

        public string ReferenceId { get; set; }

        public DateTime NodeTime { get; set; }

        /// <summary>The shared node; the caller adds its content as children and disposes it.</summary>
        public IACNode Create()
        {
            var node = nodeFactory.CreateNode(ReferenceId, "SharedRecord");
            node.SetAttribute("ReferenceId", ReferenceId);
            node.SetAttribute("Time", NodeTime.ToUniversalTime().ToString("o"));
            return node;
        }
    }

    /// <summary>
    /// Adds the attributes that exclusion (omit) lists are matched against: who, where and what,
    /// in lower case.
    /// </summary>
    public class ActivityRecordNodeExcludeAttributesBuilder
    {
        public void Build(IACNode node, ActivityRecord record)
        {
            node.SetAttribute("ExcludeWho", (record.Account?.Name ?? string.Empty).ToLowerInvariant());
            node.SetAttribute("ExcludeWhere", (record.Where ?? string.Empty).ToLowerInvariant());
            node.SetAttribute("ExcludeWhat", (record.ObjectPath ?? string.Empty).ToLowerInvariant());
        }
    }

    /// <summary>Builds the node of ActivityRecord, stamped with NodeTime and the product id.</summary>
    public class ActivityRecordNodeBuilder
    {
        readonly NodeFactory nodeFactory;

        public ActivityRecordNodeBuilder(NodeFactory nodeFactory)
        {
            this.nodeFactory = nodeFactory;
        }

        public Guid ProductId { get; set; }

        public ActivityRecordNodeExcludeAttributesBuilder AttributesBuilder { get; set; }

        public IReadOnlyActivityRecord ActivityRecord { get; set; }

        public DateTime NodeTime { get; set; }

        /// <summary>The record's node; the caller disposes it.</summary>
        public IACNode Create()
        {
            var source = ActivityRecord;
            var node = nodeFactory.CreateNode("ActivityRecord", "ActivityRecord");
            node.SetAttribute("ProductId", ProductId);
            node.SetAttribute("NodeTime", NodeTime.ToUniversalTime().ToString("o"));
            node.SetAttribute("AuditSystem", source.AuditSystem);
            node.SetAttribute("ManagedObject", source.ManagedObject);
            if (source.ManagedObjectName != null)
                node.SetAttribute("ManagedObjectName", source.ManagedObjectName);
            node.SetAttribute("Action", source.Action);
            node.SetAttribute("Time", source.Time.ToUniversalTime().ToString("o"));
            if (source is ActivityRecord record)
            {
                node.SetAttribute("CorrelationId", record.CorrelationId);
                SetIfPresent(node, "Who", record.Account?.Name);
                SetIfPresent(node, "Where", record.Where);
                SetIfPresent(node, "ObjectType", record.ObjectType);
                SetIfPresent(node, "What", record.ObjectPath);
                SetIfPresent(node, "AuditItemValue", record.AuditItemValue);
                SetIfPresent(node, "AuditItemType", record.AuditItemType);
                var workstations = record.NetworkInfoItems?.Select(x => x.Workstation ?? string.Empty).ToArray();
                if (workstations != null)
                    node.SetAttribute("Workstation", workstations);
                if (record.Details != null)
                    using (var details = node.AddChild("Details"))
                    {
                        foreach (var property in record.Details.Properties ?? Enumerable.Empty<PropertyValue>())
                            details.SetAttribute(property.Name, property.Value ?? string.Empty);
                        foreach (var property in record.Details.NameValueProperties ?? Enumerable.Empty<PropertyNameValue>())
                            using (var child = details.AddChild(property.InternalName))
                            {
                                child.SetAttribute("Name", property.Name ?? string.Empty);
                                child.SetAttribute("Value", property.Value ?? string.Empty);
                            }
                    }
                AttributesBuilder?.Build(node, record);
            }
            return node;
        }

        static void SetIfPresent(IACNode node, string name, string value)
        {
            if (value != null)
                node.SetAttribute(name, value);
        }
    }
}
