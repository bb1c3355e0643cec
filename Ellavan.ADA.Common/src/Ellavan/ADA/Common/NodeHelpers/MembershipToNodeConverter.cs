/*
 * Builds group and account data nodes from membership records for a change's subject and for its
 * object, then reports the ids found back through ChangeMetadata. Subject handling runs only when
 * membership data collection is enabled, and object handling only when nested-groups membership is
 * enabled. Two lists kept for the converter's lifetime make each membership and each group produce
 * nodes once; later changes that refer to them get only their ids. Within a membership, new group
 * root nodes are added before the account node that lists their ids.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.MembershipTracking;
using MembershipTracker.Interfaces.Data;
using Ellavan.AuditCore;
using Ellavan.ADA.Common.ConfigServerHelpers;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.NodeHelpers
{
	public class MembershipToNodeConverter :IMembershipToNodeConverter
	{
		private IMembershipManager _membershipManager;
		private bool _membershipDataCollectionEnabled;
		private bool _nestedGroupsMembership;
		/// <summary>
		/// Both lists only grow and are searched linearly, and they are shared by subject and
		/// object handling across every call.
		/// </summary>
		private List<Guid> _processedMemberships;
		private List<Guid> _processedGroups;
		
		public MembershipToNodeConverter(IMembershipManager manager, bool membershipDataCollectionEnabled, bool nestedGroupsMembership)
		{
			_membershipManager = manager;
			_membershipDataCollectionEnabled = membershipDataCollectionEnabled;
			_nestedGroupsMembership = nestedGroupsMembership;

			_processedMemberships = new List<Guid>();
			_processedGroups = new List<Guid>();
		}

		public IEnumerable<IACNode>	Convert(IChange change, ChangeMetadata metadata)
		{
			var membershipNodes = new MembershipNodesContainer();
			if (_membershipDataCollectionEnabled)
				ConvertSubject(membershipNodes, change, metadata);
			if (_nestedGroupsMembership)
				ConvertObject(membershipNodes, change, metadata);

			// Both ids are written even when nothing was found, so Guid.Empty replaces any earlier
			// value in metadata.
			metadata.MembershipAccountId = membershipNodes.AccountSnid;
			metadata.ObjectMembershipId = membershipNodes.ObjectMembershipSnid;
			
			return membershipNodes.MembershipNodes;
		}

		private void ConvertSubject(MembershipNodesContainer membershipNodes, IChange change, ChangeMetadata metadata)
		{
			IUserMembership membership = null;
			var subject = SubjectHelper.GetPrimarySubject(change);
			// Without a primary subject, with a system subject, or with an empty MembershipGuid,
			// no membership is fetched and AccountSnid stays Guid.Empty.
			if (subject != null)
			{
				if (!subject.IsSystem() && change.MembershipGuid != Guid.Empty)
				{
					membership = _membershipManager.GetMembership(change.MembershipGuid);
				}
			}
			if (membership != null)
			{
				// A membership already emitted adds no nodes, but its id is still reported below.
				if (!_processedMemberships.Contains(membership.UserMembershipGuid))
				{
					var groupsGuids = new List<Guid>();
					foreach (var groupMembership in membership.Groups)
					{
						// Find returns Guid.Empty when no match exists, which is why Empty here
						// means the group has not been emitted yet.
						Guid groupEquivalentSnid = _processedGroups.Find(item => item.CompareTo(groupMembership.Id) == 0);
						if (groupEquivalentSnid == Guid.Empty)
						{
							groupEquivalentSnid = groupMembership.Id;
							// An empty group id is replaced by a fresh random Guid; Empty is never
							// found in the list, so such a group gets a new root node every time
							// it is met.
							if (groupMembership.Id == Guid.Empty) groupEquivalentSnid = Guid.NewGuid();

							// The root node is keyed by the group's id, stamped with the change
							// time, and holds the group data node as its child.
							var groupNode = ConfigServerNodeHelper.CreateRootNode(groupEquivalentSnid);
							//from audit core & AccountActivity object summary
							groupNode.SetAttribute(RptFields.cRecDateCR, change.ModificationTime.ToFileTimeUtc());
							var groupDataNode = ConvertGroupNode(groupMembership.Group, groupEquivalentSnid, metadata);
							groupNode.AddChild(groupDataNode);
							membershipNodes.MembershipNodes.Add(groupNode);

							_processedGroups.Add(groupEquivalentSnid);
						}
						groupsGuids.Add(groupEquivalentSnid);
					}
					// The account node lists the ids of all its groups, including groups emitted
					// by earlier calls, and uses the subject's modification time.
					var accountDataNode = ConvertAccountNode(membership, subject.ModificationTime, groupsGuids, metadata);
					membershipNodes.MembershipNodes.Add(accountDataNode);

					_processedMemberships.Add(membership.UserMembershipGuid);
				}
				membershipNodes.AccountSnid = membership.UserMembershipGuid;
			}
		}
		
		private void ConvertObject(MembershipNodesContainer membershipNodes, IChange change, ChangeMetadata metadata)
		{
			// Same steps as ConvertSubject, but driven by ObjectMembershipGuid and without the
			// subject checks; because it shares the processed lists, a membership already emitted
			// as a subject is not emitted again here.
			if (change.ObjectMembershipGuid == Guid.Empty)
				return;

			IUserMembership membership = null;
			membership = _membershipManager.GetMembership(change.ObjectMembershipGuid);
			if (membership != null)
			{
				if (!_processedMemberships.Contains(membership.UserMembershipGuid))
				{
					var groupsGuids = new List<Guid>();
					foreach (var groupMembership in membership.Groups)
					{
						Guid groupEquivalentSnid = _processedGroups.Find(item => item.CompareTo(groupMembership.Id) == 0);
						if (groupEquivalentSnid == Guid.Empty)
						{
							groupEquivalentSnid = groupMembership.Id;
							if (groupMembership.Id == Guid.Empty) groupEquivalentSnid = Guid.NewGuid();

							var groupNode = ConfigServerNodeHelper.CreateRootNode(groupEquivalentSnid);
							//from audit core & AccountActivity object summary
							groupNode.SetAttribute(RptFields.cRecDateCR, change.ModificationTime.ToFileTimeUtc()); 
							var groupDataNode = ConvertGroupNode(groupMembership.Group, groupEquivalentSnid, metadata);
							groupNode.AddChild(groupDataNode);
							membershipNodes.MembershipNodes.Add(groupNode);

							_processedGroups.Add(groupEquivalentSnid);
						}
						groupsGuids.Add(groupEquivalentSnid);
					}
					var subject = SubjectHelper.GetPrimarySubject(change);
					// With no primary subject, the account record uses the change time.
					var accountDataNode = ConvertAccountNode(membership, subject != null ? subject.ModificationTime : change.ModificationTime, groupsGuids, metadata);
					membershipNodes.MembershipNodes.Add(accountDataNode);

					_processedMemberships.Add(membership.UserMembershipGuid);
				}
				membershipNodes.ObjectMembershipSnid = membership.UserMembershipGuid;
			}
		}

		/// <summary>
		/// The group's row guid is the same id used for its root node and in the account's group
		/// arrays, which links the records.
		/// </summary>
		private IACNode ConvertGroupNode(IGroup2 group, Guid groupEquivalentSnid, ChangeMetadata metadata)
		{
			var groupNode = ACNodeFactory.CreateNode();
			groupNode.NodeType = RptFields.cGroupDataNodeType;
			groupNode.SetAttribute(RptFields.cGroupName, group.GroupName);
			groupNode.SetAttribute(RptFields.cGroupDomain, group.Domain);
			groupNode.SetAttribute(RptFields.cGroupSid, group.GroupSid);

			groupNode.SetAttribute(RptFields.cRowGuid_GroupData, groupEquivalentSnid);
			groupNode.SetAttribute(RptFields.cRowGuid_AuditSystem, metadata.AuditSystemGuid);
			groupNode.SetAttribute(RptFields.cRowGuid_ManagedObject, metadata.ManagedObjectGuid);
			//from audit core & AccountActivity object summary
			groupNode.SetAttribute(RptFields.cRowGuid_ManagedObjectName, metadata.ManagedObjectDisplayName);
			groupNode.SetAttribute(RptFields.AuditItemSummaryTypeName, metadata.AuditItemType);
			groupNode.SetAttribute(RptFields.AuditItemSummaryValue, metadata.AuditItemValue);

			return groupNode;
		}

		private IACNode ConvertAccountNode(IUserMembership membership, DateTime timeStamp, List<Guid> groupsGuids, ChangeMetadata metadata)
		{
			var accountNode = ACNodeFactory.CreateNode();
			accountNode.NodeType = RptFields.cAccountDataNodeType;
			accountNode.SetAttribute(RptFields.cRowGuid_AccountData, membership.UserMembershipGuid);
			accountNode.SetAttribute(RptFields.cAccountName, GetAccountName(membership.User.DomainName, membership.User.UserName));
			accountNode.SetAttribute(RptFields.cAccountSid, membership.User.UserSid);
			// The collection date comes from the membership record, while the record date below is
			// the time passed in by the caller.
			accountNode.SetAttribute(RptFields.cAccountCollectionDate, membership.CollectionTime.ToFileTimeUtc());
			//from audit core & AccountActivity object summary
			accountNode.SetAttribute(RptFields.cRecDateCR, timeStamp.ToFileTimeUtc());
			accountNode.SetAttribute(RptFields.cAccountSidArray, groupsGuids.ToArray());
			var distinctGroupsGuids = new List<Guid>(groupsGuids);
			accountNode.SetAttribute(RptFields.cAccountSidDistinctArray, distinctGroupsGuids.ToArray());
			accountNode.SetAttribute(RptFields.cRowGuid_AuditSystem, metadata.AuditSystemGuid);
			accountNode.SetAttribute(RptFields.cRowGuid_ManagedObject, metadata.ManagedObjectGuid);
			accountNode.SetAttribute(RptFields.cRowGuid_ManagedObjectName, metadata.ManagedObjectDisplayName);
			accountNode.SetAttribute(RptFields.AuditItemSummaryTypeName, metadata.AuditItemType);
			accountNode.SetAttribute(RptFields.AuditItemSummaryValue, metadata.AuditItemValue);

			return accountNode;
		}

		private string GetAccountName(String domain, String samAccountName)
		{
			return string.Format(@"{0}\{1}", domain, samAccountName);
		}
		
		/// <summary>
		/// Disposes the membership manager supplied at construction.
		/// </summary>
		public void Dispose()
		{
			if (_membershipManager != null)
				_membershipManager.Dispose();
		}
	}
}
