/*
 * Serializes one ActivityRecord into a node. Its scalar fields become attributes of the root, and
 * its three collections become child nodes named Details, DetailsAtts and Properties. The record
 * must not be a skipped one, because the collections are enumerated without null checks.
 */
using Ellavan.AuditCore;

namespace Ellavan.Cancellation.ActivityRecords
{
    internal static class ActivityRecordNodeHelper
    {
        internal static IACNode ConvertToNode(this ActivityRecord record)
        {
            var resultNode = ACNodeFactory.CreateNode();
            resultNode.SetAttribute("Action", record.ActionType.ToString());
            resultNode.SetAttribute("ObjectType", record.ObjectType.ToString());
            resultNode.SetAttribute("ObjectPath", record.ObjectPath);
            resultNode.SetAttribute("Instance", record.InstanceName);
            resultNode.SetAttribute("Workstation", record.SourceWorkstation);
            resultNode.SetAttribute("Who", record.ChangeOwner);
            // ToFileTimeUtc converts a Local time to UTC first and treats Unspecified as local. It
            // counts 100-nanosecond ticks since 1601 UTC.
            resultNode.SetAttribute("When_FT", record.Time.ToFileTimeUtc());

            using (var node = ACNodeFactory.CreateNode("Details"))
            {
                // Adds one unnamed child per entry; key "1" with pair ("Owner","x") gives Id=1,
                // PropName=Owner, PropValue=x.
                foreach (var kvp in record.Details)
                {
                    using (var child = ACNodeFactory.CreateNode())
                    {
                        child.SetAttribute("Id", kvp.Key);
                        child.SetAttribute("PropName", kvp.Value.Key);
                        child.SetAttribute("PropValue", kvp.Value.Value);
                        node.AddChild(child);
                    }
                }

                resultNode.AddChild(node);
            }

            using (var node = ACNodeFactory.CreateNode("DetailsAtts"))
            {
                // Keys become attribute names, and null values are written as empty strings.
                foreach (var kvp in record.PropertiesAsDetails)
                    node.SetAttribute(kvp.Key, kvp.Value ?? string.Empty);
                resultNode.AddChild(node);
            }

            using (var node = ACNodeFactory.CreateNode("Properties"))
            {
                // Same mapping as DetailsAtts: keys become attribute names and null values become
                // empty strings.
                foreach (var kvp in record.Properties)
                    node.SetAttribute(kvp.Key, kvp.Value ?? string.Empty);
                resultNode.AddChild(node);
            }

            return resultNode;
        }
    }
}
