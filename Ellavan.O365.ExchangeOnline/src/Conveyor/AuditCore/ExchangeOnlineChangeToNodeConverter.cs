/*
 * Converts an Exchange Online change into one change node for the audit core. The node gets
 * attributes from the change, the product id and the metadata. The subject becomes child nodes
 * through SubjectToNodeConverter. Object properties and change details get collection children
 * only when present. Nothing is held between calls apart from the product id, so Dispose has
 * nothing to release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeAuditDataModel;

namespace Ellavan.O365.ExchangeOnline.Conveyor.AuditCore
{
    public class ExchangeOnlineChangeToNodeConverter : IAuditDataToNodeConverter<Change>, IDisposable
    {
        /// <summary>
        /// Written as the account id attribute on every change node.
        /// </summary>
        private readonly int _productId;

        public ExchangeOnlineChangeToNodeConverter(int productId)
        {
            this._productId = productId;
        }

        public void Dispose()
        {
            
        }

        /// <summary>
        /// Always returns a list with exactly one node.
        /// </summary>
        public IEnumerable<IACNode> Convert(Change change, ChangeMetadata metadata)
        {
            var nodes = new List<IACNode>();
            var changeNode = ConvertChangeToNode(change, metadata, _productId);
            nodes.Add(changeNode);
            return nodes;
        }

        #region Node Creation

        /// <summary>
        /// Subject attributes go on after the fixed attributes; the property and detail collections
        /// are appended last, and only when non-empty, so an empty collection adds no child node.
        /// </summary>
        private static IACNode ConvertChangeToNode(IChange change, ChangeMetadata metadata, int productId)
        {
            var node = ACNodeFactory.CreateNode();
            node.NodeType = NodeNames.NodeChange;
            node.SetAttribute(NodeNames.AttChangeObjectType, change.ObjectType);
            node.SetAttribute(NodeNames.AttChangeObjectPath, change.ObjectPath);
            node.SetAttribute(NodeNames.AttChangeAction, (int) change.Action);
            node.SetAttribute(NodeNames.AttChangeAccountId, productId);

            node.SetAttribute(NodeNames.AttChangeModificationTimeInFileTimeFormat
                , change.Subject.ModificationTime.ToFileTimeUtc());

            node.SetAttribute(NodeNames.AttChangeChangeTimeInFileTimeFormat
                , change.Subject.ModificationTime.ToFileTimeUtc());

            node.SetAttribute(NodeNames.AttChangeDuplicateId, change.DuplicateId);

            // The membership id is omitted when it is Guid.Empty, for example a change that
            // belongs to no membership.
            if (metadata.ObjectMembershipId != Guid.Empty)
                node.SetAttribute(NodeNames.AttChangeObjectMembershipId, metadata.ObjectMembershipId);

            node.SetAttribute(NodeNames.AttChangeAuditSystemGuid, metadata.AuditSystemGuid);
            node.SetAttribute(NodeNames.AttChangeManagedObjectGuid, metadata.ManagedObjectGuid);
            node.SetAttribute(NodeNames.AttChangeManagedObjectDisplayName, metadata.ManagedObjectDisplayName);

            node.SetAttribute(NodeNames.AttChangeAuditItemType, metadata.AuditItemType);
            node.SetAttribute(NodeNames.AttChangeAuditItemValue, metadata.AuditItemValue);

            ConvertSubjectToNodeAttributes(node, change, metadata);

            if (change.ObjectProperties.Count > 0)
                node.AddChild(GetObjectPropertiesNode(change));

            if (change.ChangeDetails.Count > 0)
                node.AddChild(ChangeDetsilsToNode(change));

            return node;
        }

        #endregion

        private static void ConvertSubjectToNodeAttributes(IACNode changeNode, IChange change, ChangeMetadata metadata)
        {
            var subjectConverter = new SubjectToNodeConverter();
            subjectConverter.InitializeSubjectAttributes(changeNode, change, metadata);
        }
        
        #region ObjectProperties

        /// <summary>
        /// Each property becomes one entry whose values are joined; a property with no values gets
        /// null from CreateStringFromList, which ConvertObjectPropertyToNode writes as an empty
        /// string.
        /// </summary>
        private static IACNode GetObjectPropertiesNode(IChange source)
        {
            var converter = new NodeCollection<DictionaryEntry>(NodeNames.CollectionObjectProperties, ConvertObjectPropertyToNode);
            foreach (var objectProperty in source.ObjectProperties)
            {
                converter.Add(new DictionaryEntry(objectProperty.Key, CreateStringFromList(objectProperty.Values)));
            }
            return converter.Node;
        }
        private static IACNode ConvertObjectPropertyToNode(DictionaryEntry source)
        {
            var node = ACNodeFactory.CreateNode();
            node.NodeType = NodeNames.CollectionObjectProperties;
            node.SetAttribute(NodeNames.AttChangeDetailPropertyName, source.Key.ToString());
            node.SetAttribute(NodeNames.AttChangeDetailPropertyValue, source.Value == null ? string.Empty : source.Value.ToString());
            return node;
        }

        #endregion

        #region ChangeDetails

        private static IACNode ChangeDetsilsToNode(IChange change)
        {
            var converter = new NodeCollection<ChangeDetail>(NodeNames.CollectionChangeDetails,ConvertChangeDetailToNode);
            foreach (var changeDetail in change.ChangeDetails)
            {
                converter.Add(changeDetail);
            }
            return converter.Node;
        }
        /// <summary>
        /// Dispatches on the detail type: entry UIDs get a node with only the property names,
        /// localizable strings keep a single value, and any other type is treated as a collection.
        /// </summary>
        private static IACNode ConvertChangeDetailToNode(ChangeDetail source)
        {
            if (source.PropertyType == DetailValueType.EntryPropertyUid)
            {
                return GetChangeDetailNode(source, NodeNames.ChangeDetailUid);
            }
            if (source.PropertyType == DetailValueType.LocalizableString)
            {
                return CreateStringChangeDetailNode(source);
            }
            return CreateCollectionChangeDetailNode(source);
        }
        /// <summary>
        /// Only the first element of each list is written, so previous ["old","older"] gives "old";
        /// a null first element is written as an empty string, and a null or empty list leaves the
        /// attribute out.
        /// </summary>
        private static IACNode CreateStringChangeDetailNode(ChangeDetail source)
        {
            IACNode node = GetChangeDetailNode(source, NodeNames.ChangeDetailString);
            if (source.PreviousValues.IsNullOrEmpty() == false)
            {
                node.SetAttribute(NodeNames.ChangeDeatailPreviousValue, source.PreviousValues.First() ?? string.Empty);
            }
            if (source.CurrentValues.IsNullOrEmpty() == false)
            {
                node.SetAttribute(NodeNames.ChangeDeatailCurrentValue, source.CurrentValues.First() ?? string.Empty);
            }
            return node;
        }
        private static IACNode CreateCollectionChangeDetailNode(ChangeDetail source)
        {
            IACNode node = GetChangeDetailNode(source, NodeNames.ChangeDetailCollection);
            // Unlike the string form, these lists are assumed non-null, and all elements are
            // written joined into one string.
            if (source.PreviousValues.Count > 0)
            {
                node.SetAttribute(NodeNames.ChangeDeatailPreviousValue, CreateStringFromList(source.PreviousValues) ?? string.Empty);
            }
            if (source.CurrentValues.Count > 0)
            {
                node.SetAttribute(NodeNames.ChangeDeatailCurrentValue, CreateStringFromList(source.CurrentValues) ?? string.Empty);
            }
            return node;
        }
        /// <summary>
        /// The internal name is written only when non-empty, while the display property name is
        /// always set, even when it is null.
        /// </summary>
        private static IACNode GetChangeDetailNode(ChangeDetail source, string nodeType)
        {
            IACNode node = ACNodeFactory.CreateNode();
            node.NodeType = nodeType;
            if (string.IsNullOrEmpty(source.PropertyNameInternal) == false)
            {
                node.SetAttribute(NodeNames.AttChangeDetailPropertyNameInternal, source.PropertyNameInternal);
            }
            node.SetAttribute(NodeNames.AttChangeDetailPropertyName, source.PropertyName);
            return node;
        }
        #endregion

        /// <summary>
        /// Returns null rather than an empty string for an empty list, so callers can tell "no
        /// values" apart; ["a","b"] becomes "a, b".
        /// </summary>
        private static string CreateStringFromList(IList<string> listValue)
        {
            if (listValue.Any() == false)
                return null;

            return string.Join(@", ", listValue.ToArray());
        }
    }
}
