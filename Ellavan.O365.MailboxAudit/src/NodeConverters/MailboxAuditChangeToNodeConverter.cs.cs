/*
 * Turns one mailbox audit Change into a tree of audit nodes for the collecting product. Convert
 * wraps the single result of ConvertChange in a list. ConvertChange builds a SignificantChange
 * root node from the change and its metadata, then passes it to SubjectToNodeConverter for the
 * initiator and network children. It then adds an ObjectProperties child and a Change child, each
 * only when the matching collection on the change is non-empty. Each child is built by a
 * NodeCollection from a per-item factory method, and the detail factory picks a node type from the
 * detail's PropertyType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.Constants;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeAuditDataModel;

namespace Ellavan.O365.MailboxAudit.NodeConverters
{
    public class MailboxAuditChangeToNodeConverter : IAuditDataToNodeConverter<Change>
    {
        /// <summary>
        /// Product id of the collector, written to every root node as CollectingProductId.
        /// </summary>
        private readonly int _productId;

        public MailboxAuditChangeToNodeConverter(int productId)
        {
            _productId = productId;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Always returns a list with exactly one node, since each Change maps to one root node.
        /// </summary>
        public IEnumerable<IACNode> Convert(Change change, ChangeMetadata metadata)
        {
            var changes = new List<IACNode>();
            var changeNode = ConvertChange(change, metadata, _productId);
            changes.Add(changeNode);
            return changes;
        }

        private static IACNode ConvertChange(IChange change, ChangeMetadata metadata, int productId)
        {
            // One timestamp feeds both EventTime and ObjectModificationTime, so the two attributes
            // always match. They are stored as Windows file time in UTC.
            var changeDateTime = change.Subject.ModificationTime;
            var changeRootNode = ACNodeFactory.CreateNode();
            changeRootNode.NodeType = NodeTypeNames.SignificantChange;
            changeRootNode.SetAttribute(FieldNames.ObjectType, change.ObjectType);
            changeRootNode.SetAttribute(FieldNames.ObjectPath, change.ObjectPath);
            changeRootNode.SetAttribute(FieldNames.ActionType, (int)change.Action);
            changeRootNode.SetAttribute(FieldNames.CollectingProductId, productId);
            changeRootNode.SetAttribute(FieldNames.EventTime, changeDateTime.ToFileTimeUtc());
            changeRootNode.SetAttribute(FieldNames.ObjectModificationTime, changeDateTime.ToFileTimeUtc());

            changeRootNode.SetAttribute(FieldNames.DuplicateId, change.DuplicateId);
            changeRootNode.SetAttribute(FieldNames.AuditSystemGuid, metadata.AuditSystemGuid);
            changeRootNode.SetAttribute(FieldNames.ManagedObjectGuid, metadata.ManagedObjectGuid);
            changeRootNode.SetAttribute(FieldNames.ManagedObjectDisplayName, metadata.ManagedObjectDisplayName);
            changeRootNode.SetAttribute(FieldNames.AuditItemType, metadata.AuditItemType);
            changeRootNode.SetAttribute(FieldNames.AuditItemValue, metadata.AuditItemValue);

            // Runs after the metadata attributes are set, so the Who and NetworkAction children
            // are added before any ObjectProperties or Change child.
            InitializeRootNodeAttributes(changeRootNode, change, metadata);

            // Empty collections add no child at all, rather than an empty container node.
            if (change.ObjectProperties.Count > 0)
            {
                changeRootNode.AddChild(GetObjectPropertiesNode(change));
            }
            if (change.ChangeDetails.Count > 0)
            {
                changeRootNode.AddChild(GetChangeDetailsNode(change));
            }

            return changeRootNode;
        }



        private static void InitializeRootNodeAttributes(IACNode changeNode, IChange change, ChangeMetadata changeMetadata)
        {
            var subjectToNodeConverter = new SubjectToNodeConverter();
            subjectToNodeConverter.InitializeSubjectAttributes(changeNode, change, changeMetadata);
        }

        private static IACNode GetChangeDetailsNode(IChange change)
        {
            // The method group resolves to the GetChangeDetailsNode(ChangeDetail) overload, which
            // NodeCollection uses as the factory for each added detail.
            var changesNodeCollection =
                new NodeCollection<ChangeDetail>(NodeTypeNames.Change, GetChangeDetailsNode);

            foreach (var changeDetail in change.ChangeDetails)
            {
                changesNodeCollection.Add(changeDetail);
            }

            return changesNodeCollection.Node;
        }

        /// <summary>
        /// Sacl details become SaclChange nodes and RawData details become BinaryChange nodes.
        /// Every other PropertyType becomes an AdditionalCharacteristic node carrying old and new
        /// values.
        /// </summary>
        private static IACNode GetChangeDetailsNode(ChangeDetail changeDetail)
        {
            if (changeDetail.PropertyType == DetailValueType.Sacl)
            {
                return CreateDetailNode(changeDetail, NodeTypeNames.SaclChange);
            }

            if (changeDetail.PropertyType == DetailValueType.RawData)
            {
                return CreateRawDataChangeNode(changeDetail);
            }

            return CreateAdditionalCharacteristicNode(changeDetail);
        }

        /// <summary>
        /// Binary details carry only their property names; no old or new value is written.
        /// </summary>
        private static IACNode CreateRawDataChangeNode(ChangeDetail changeDetail)
        {
            return CreateDetailNode(changeDetail, NodeTypeNames.BinaryChange);
        }

        private static IACNode CreateAdditionalCharacteristicNode(ChangeDetail changeDetail)
        {
            var changeNode = CreateDetailNode(changeDetail, NodeTypeNames.AdditionalCharacteristic);

            // Only the first previous and first current value are recorded. A null entry is stored
            // as an empty string. An empty list leaves the attribute unset.
            if (changeDetail.PreviousValues.Count > 0)
            {
                changeNode.SetAttribute(FieldNames.OldValue, changeDetail.PreviousValues[0] ?? string.Empty);
            }
            if (changeDetail.CurrentValues.Count > 0)
            {
                changeNode.SetAttribute(FieldNames.NewValue, changeDetail.CurrentValues[0] ?? string.Empty);
            }

            return changeNode;
        }

        private static IACNode CreateDetailNode(ChangeDetail changeDetail, string nodeType)
        {
            var changeNode = ACNodeFactory.CreateNode();
            changeNode.NodeType = nodeType;

            // PropertyNameInternal is written only when it has text, while PropertyName is always
            // written.
            if (!string.IsNullOrEmpty(changeDetail.PropertyNameInternal))
                changeNode.SetAttribute(FieldNames.PropertyNameInternal, changeDetail.PropertyNameInternal);

            changeNode.SetAttribute(FieldNames.PropertyName, changeDetail.PropertyName);

            return changeNode;
        }

        private static IACNode GetObjectPropertiesNode(IChange change)
        {
            // The method group resolves to the GetObjectPropertiesNode(DictionaryEntry) overload,
            // which builds one node per key/value entry.
            var objectPropertiesCollection =
                new NodeCollection<DictionaryEntry>(NodeTypeNames.ObjectProperties,
                    GetObjectPropertiesNode);

            foreach (var property in change.ObjectProperties)
            {
                // Multi-valued properties are flattened to a single string per key before the node
                // is built.
                objectPropertiesCollection.Add(new DictionaryEntry(property.Key,
                    JoinValues(property.Values)));
            }

            return objectPropertiesCollection.Node;
        }

        private static IACNode GetObjectPropertiesNode(DictionaryEntry objectProperties)
        {
            var propertyNode = ACNodeFactory.CreateNode();
            propertyNode.NodeType = NodeTypeNames.ObjectProperties;
            // Key and Value are read through ToString, so each entry built above must carry
            // non-null objects.
            propertyNode.SetAttribute(FieldNames.PropertyName, objectProperties.Key.ToString());
            propertyNode.SetAttribute(FieldNames.PropertyValue, objectProperties.Value.ToString());
            return propertyNode;
        }

        /// <summary>
        /// Joins values with semicolons, so ["a", "b"] becomes "a;b". An empty list returns null
        /// instead of an empty string.
        /// </summary>
        private static string JoinValues(IList<string> values)
        {
            if (!values.Any())
                return null;

            return string.Join(";", values.ToArray());
        }
    }
}
