/*
 * Turns one audit change into a single report event node. ConvertChangeNode fills the event with
 * object, change-type, product, duplicate, timestamp and metadata attributes, and hands subject
 * attributes to SubjectToNodeConverter. It then attaches up to two child collections: one summary
 * node per object property and one node per change detail. Each detail's node type is picked from
 * its flags in a fixed priority, and the timestamp falls back from the change time to the metadata
 * time to the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.AuditDataModel;
using System.Diagnostics;

namespace Ellavan.ADA.Common.NodeHelpers
{
	public class ActiveDirectoryChangeToReportNodeConverter : IChangeToNodeConverter
	{
		/// <summary>
		/// Product id passed in at construction and written onto every event node this converter
		/// builds.
		/// </summary>
		private int _productId;

		public ActiveDirectoryChangeToReportNodeConverter(int productId)
		{
			_productId = productId;
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// The returned list always holds exactly one node, the event for this change.
		/// </summary>
		public IEnumerable<IACNode> Convert(IChange change, ChangeMetadata metadata)
		{
			var nodes = new List<IACNode>();

			var convertedChangeNode = ConvertChangeNode(change as ADChangeElem, metadata, _productId);
			nodes.Add(convertedChangeNode);

			return nodes;
		}

		#region Node Conversion

		private static IACNode ConvertChangeNode(ADChangeElem change, ChangeMetadata metadata, int productId)
		{
			var changeNode = ACNodeFactory.CreateNode();
			changeNode.NodeType = RptFields.adc_StNtEvent;

			changeNode.SetAttribute(RptFields.adc_StNaObjectType, change.strObjectType);
			changeNode.SetAttribute(RptFields.adc_StNaObjectPath, change.strObjectPath);
			changeNode.SetAttribute(RptFields.adc_StNaChangeType, (int)change.ctChangeType);
			changeNode.SetAttribute(RptFields.adc_StNaProductId, productId);
			changeNode.SetAttribute(RptFields.adc_StNaDuplicateId, change.DuplicateId);

			//from audit core & AccountActivity object summary
			long timeStamp = GetTimeStamp(change, metadata);
			// The same FILETIME value goes into both the event timestamp and the object-summary
			// timestamp fields.
			changeNode.SetAttribute(RptFields.adc_StNtEventTimestamp, timeStamp);
			changeNode.SetAttribute(RptFields.ObjectSummaryTimestamp, timeStamp);

			// ObjectMembershipId is written by the membership converter, which
			// AuditCoreChangesConverter runs before this one; Guid.Empty means no object
			// membership was found, and the attribute is then left off.
			if (metadata.ObjectMembershipId != Guid.Empty)
				changeNode.SetAttribute(RptFields.cRowGuid_ObjectMembership, metadata.ObjectMembershipId);
			changeNode.SetAttribute(RptFields.cRowGuid_AuditSystem, metadata.AuditSystemGuid);
			changeNode.SetAttribute(RptFields.cRowGuid_ManagedObject, metadata.ManagedObjectGuid);
			//from audit core & AccountActivity object summary
			changeNode.SetAttribute(RptFields.cRowGuid_ManagedObjectName, metadata.ManagedObjectDisplayName);
			changeNode.SetAttribute(RptFields.AuditItemSummaryTypeName, metadata.AuditItemType);
			changeNode.SetAttribute(RptFields.AuditItemSummaryValue, metadata.AuditItemValue);

			InitializeSubjectAttributes(changeNode, change, metadata);

			// A child collection is attached only when there is something in it, so a change with
			// no properties and no details yields an event node with no children.
			if (change.htObjProps.Count > 0)
				changeNode.AddChild(ConvertObjectProps(change));

			if (change.arrDetails.Count > 0)
				changeNode.AddChild(ConvertChangeDetails(change));

			return changeNode;
		}

		/// <summary>
		/// Fallback order, traced: if ModificationTime is DateTime.MinValue the metadata Timestamp
		/// is used, and if that is also MinValue the local current time is used.
		/// </summary>
		private static long GetTimeStamp(ADChangeElem change, ChangeMetadata metadata)
		{
			try
			{
				DateTime timeStamp = change.ModificationTime;
				if (timeStamp.Equals(DateTime.MinValue))
					timeStamp = metadata.Timestamp;
				if (timeStamp.Equals(DateTime.MinValue))
					timeStamp = DateTime.Now;

				// ToFileTimeUtc counts 100-nanosecond intervals since 1601 UTC and throws for
				// earlier times; such a failure is traced and the method returns 0.
				return timeStamp.ToFileTimeUtc();
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("Failed to extract timestamp from change.", ex);
			}

			return 0;
		}

		private static void InitializeSubjectAttributes(IACNode convertedChangeNode, ADChangeElem change, ChangeMetadata metadata)
		{
			var subjectConverter = new SubjectToNodeConverter();
			subjectConverter.InitializeSubjectAttributes(convertedChangeNode, change, metadata);
		}

		private static IACNode ConvertChangeDetails(ADChangeElem change)
		{
			// NodeCollection takes the detail-summary node type plus ConvertChangeDetail as its
			// per-item converter, and its Node is returned once every detail has been added.
			var collectionFactory = new NodeCollection<ADChangeDetails>(RptFields.ObjectChangeDetailSummary, ConvertChangeDetail);

			foreach (ADChangeDetails changeDetail in change.arrDetails)
				collectionFactory.Add(changeDetail);

			return collectionFactory.Node;
		}

		/// <summary>
		/// Flag priority is bShowOnlyPropName, then bValuesUnknown, then bMulti. For example, a
		/// detail with both bValuesUnknown and bMulti set becomes a values-unknown node that
		/// carries names only and no values.
		/// </summary>
		private static IACNode ConvertChangeDetail(ADChangeDetails changeDetail)
		{
			if (changeDetail.bShowOnlyPropName)
				return ConvertChangeDetail(changeDetail, RptFields.cAttValUNChgNodeType);

			if (changeDetail.bValuesUnknown)
				return ConvertChangeDetail(changeDetail, RptFields.ObjChangeDetValuesUnknownSummary);

			if (changeDetail.bMulti)
				return ConvertMultiChangeDetail(changeDetail);

			return ConvertSingleChangeDetail(changeDetail);
		}

		private static IACNode ConvertMultiChangeDetail(ADChangeDetails changeDetail)
		{
			var node = ConvertChangeDetail(changeDetail, RptFields.cAttValMultiChgNodeType);

			// Whether a value is written depends on the raw string being non-empty, but the value
			// stored is the unescaped form.
			if (!string.IsNullOrEmpty(changeDetail.strOldVal))
				node.SetAttribute(RptFields.cAttValOldValMulti, changeDetail.UnescapedPreviousValue);

			if(!string.IsNullOrEmpty(changeDetail.strNewVal))
				node.SetAttribute(RptFields.cAttValNewValMulti, changeDetail.UnescapedCurrentValue);

			return node;
		}

		private static IACNode ConvertSingleChangeDetail(ADChangeDetails changeDetail)
		{
			var node = ConvertChangeDetail(changeDetail, RptFields.cAttValChgNodeType);

			// The old value needs both a non-empty raw string and bOldEmpty false, while the new
			// value checks only bNewEmpty.
			if (!string.IsNullOrEmpty(changeDetail.strOldVal))
				if (!changeDetail.bOldEmpty)
					node.SetAttribute(RptFields.cAttValOldValSingle, changeDetail.UnescapedPreviousValue);

			if (!changeDetail.bNewEmpty)
				node.SetAttribute(RptFields.cAttValNewValSingle, changeDetail.UnescapedCurrentValue);

			return node;
		}

		/// <summary>
		/// Shared by every detail kind: it sets the chosen node type and both the full and short
		/// property names, and callers add any values afterwards.
		/// </summary>
		private static IACNode ConvertChangeDetail(ADChangeDetails changeDetail, string nodeType)
		{
			var node = ACNodeFactory.CreateNode();

			node.NodeType = nodeType;

			node.SetAttribute(RptFields.cAttValPropName_Full, changeDetail.strPropName_Full);
			node.SetAttribute(RptFields.cAttValPropName, changeDetail.strPropName);

			return node;
		}

		/// <summary>
		/// Each entry of htObjProps becomes one summary node, in the dictionary's own enumeration
		/// order.
		/// </summary>
		private static IACNode ConvertObjectProps(ADChangeElem change)
		{
			var collectionFactory = new NodeCollection<System.Collections.DictionaryEntry>(RptFields.ObjectSummaryNodeType, ConvertObjectSummary);

			foreach (System.Collections.DictionaryEntry hashEntry in change.htObjProps)
				collectionFactory.Add(hashEntry);

			return collectionFactory.Node;
		}

		private static IACNode ConvertObjectSummary(System.Collections.DictionaryEntry hashEntry)
		{
			var node = ACNodeFactory.CreateNode();

			node.NodeType = RptFields.ObjectSummaryNodeType;

			node.SetAttribute(RptFields.cAttValPropName, hashEntry.Key.ToString());
			// Property values are stored as their ToString text in the single-value field.
			node.SetAttribute(RptFields.cAttValNewValSingle, hashEntry.Value.ToString());

			return node;
		}

		#endregion
	}
}
