using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Data;

namespace Ellavan.O365.AzureAd.Snapshot
{
	/// <summary>
	/// Builds membership trees of groups and caches them for the provider lifetime, so later
	/// lookups share already built subtrees.
	/// </summary>
	public class EffectiveMembershipProvider : IMembershipProvider<Guid>
	{
		private readonly AzureSnapshot snapshot;
		
		/// <summary>
		/// Cache for all provider lifetime
		/// </summary>
		private LruCache<Guid, BasicGroup> groupsCache = new LruCache<Guid, BasicGroup>(20000000);
		private LruCache<Guid, BasicMember> membersCache = new LruCache<Guid, BasicMember>(10000000);

		private readonly IGroupCreator<Group> groupCreator = new AzureGroupCreator();
		private readonly IMemberCreator<GroupMember> memberCreator = new AzureMemberCreator();

		public EffectiveMembershipProvider(AzureSnapshot snapshot)
		{
			this.snapshot = snapshot;
		}

		/// <summary>
		/// Method converts find information about group to internal membership presentation model
		/// returns BasicGroup, that represents a structure, that contains membership information
		/// </summary>
		public BasicGroup GetMembership(Guid objectId)
		{
			BasicGroup root = groupsCache.Get(objectId);
			if (root == null)
			{
				var groupsTree = new Dictionary<Guid, BasicGroup>();
				//Parse tree for group
				SearchRequest request = new SearchRequest();
				request.Criteria.Add(SearchCriteria.CreateObjectIdCriteria(objectId));
				Group foundGroup = this.snapshot.Groups.FindOne(request);
				root = this.ProcessMembershipTree(foundGroup, groupsTree);
				// The recursive build may already have cached this id, so it is checked again
				// before adding.
				if (groupsCache.Get(objectId) == null)
				{
					groupsCache.Add(objectId, root);
				}
			}
			else
			{
				TraceHelper.TraceVerbose($"Found in cache Group {root.ObjectGuid}.");
			}

			return root;
		}

		/// <summary>
		/// groupsTree holds groups built in the current call; it stops a group that contains itself
		/// through nesting from recursing forever.
		/// </summary>
		BasicGroup ProcessMembershipTree(Group inputGroup, IDictionary<Guid, BasicGroup> groupsTree)
		{
			//Group converter for current session 
			BasicGroup groupResult = groupCreator.Create(inputGroup);
			// Registered before the members are walked, so a cycle back to this group finds it in
			// groupsTree.
			groupsTree.Add(groupResult.ObjectGuid, groupResult);

			foreach (GroupMember member in inputGroup.MembersEx)
			{
				if (member.MemberType == ObjectType.Group)
				{
					BasicGroup cachedGroup = groupsCache.Get(member.ObjectId);
					//we found a member group in cache
					if (cachedGroup != null)
					{
						groupResult.ChildGroups.Add(cachedGroup);
						continue;
					}
				}
				else
				{
					BasicMember cachedMember = membersCache.Get(member.ObjectId);
					//we found a member in cache
					if (cachedMember != null)
					{
						groupResult.ChildMembers.Add(cachedMember);
						continue;
					}
				}

				//we do not have the member in session graph and in the cache
				if (member.MemberType == ObjectType.Group)
				{
					BasicGroup newGroup = groupsCache.Get(member.ObjectId);
					if (newGroup == null)
					{
						// A group already being built in this call is reused, and may still be
						// incomplete at this point.
						if(!groupsTree.TryGetValue(member.ObjectId, out newGroup))
						{
							//resolve another group
							SearchRequest request = new SearchRequest();
							request.Criteria.Add(SearchCriteria.CreateObjectIdCriteria(member.ObjectId));
							Group foundGroup = this.snapshot.Groups.FindOne(request);
							newGroup = ProcessMembershipTree(foundGroup, groupsTree);
						}

						//add to cache
						if (groupsCache.Get(member.ObjectId) == null)
						{
							groupsCache.Add(member.ObjectId, newGroup);
						}
					}
					else
					{
						TraceHelper.TraceVerbose(String.Format("Duplicate found for member: {0}", member.ObjectId));
					}

					groupResult.ChildGroups.Add(newGroup);
				}
				else
				{
					//resolve member
					BasicMember memberResult = memberCreator.Create(member);
					//add to cache
					if (membersCache.Get(member.ObjectId) == null)
					{
						// Keyed by the created member's ObjectGuid, while the check above uses the
						// source member id.
						membersCache.Add(memberResult.ObjectGuid, memberResult);
					}

					groupResult.ChildMembers.Add(memberResult);
				}

			}

			return groupResult;
		}


		#region IDisposable

		/// <summary>
		/// Drops the cache references; the provider cannot be used after this.
		/// </summary>
		public void Dispose()
		{
			groupsCache = null;
			membersCache = null;
		}

		#endregion
	}
}
