/*
 * Serves directory roles read from a file-backed map keyed by object id, and expands each role's
 * member list before returning it. Searches and enumeration run every role through the same two
 * steps. First, members that are groups found in the group map add their own direct members. Then
 * the optional membership filter prunes the list. Enumeration can also append roles built from
 * templates that no stored role references, but searches never include these.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class DirectoryRoleStorage : SnapshotStorage<DirectoryRole>
	{
		private readonly IFileDataMap<Guid, DirectoryRole> map;

		/// <summary>
		/// Templates used to build roles that are absent from the map; null turns this off.
		/// </summary>
		private readonly IEnumerable<DirectoryRoleTemplate> templates;

		/// <summary>
		/// Group lookup by object id used to expand group members; null leaves member lists
		/// unexpanded.
		/// </summary>
		private readonly IDataMap<Guid, Group> groupObjectIdMap;

		/// <summary>
		/// Applied after group expansion; null keeps every member.
		/// </summary>
		private readonly IFilter<Guid> membershipFilter;

		public DirectoryRoleStorage(IFileDataMap<Guid, DirectoryRole> objectIdMap, IEnumerable<DirectoryRoleTemplate> templatesEnumerable = null, IDataMap<Guid, Group> groupObjectIdMap = null, IFilter<Guid> membershipFilter = null)
		{
			this.map = objectIdMap;
			this.templates = templatesEnumerable;
			this.groupObjectIdMap = groupObjectIdMap;
			this.membershipFilter = membershipFilter;
		}

		/// <summary>
		/// Resolves role members.
		/// Role members contains user or group objects ids
		/// method extends membership info. if member is group it takes all group members and adds them to role members
		/// </summary>
		private void ResolveRoleMembers(DirectoryRole role)
		{
			if (role == null)
			{
				return;
			}
			// Expansion runs before filtering, so members pulled in from groups are filtered too.
			ResolveGroupMembers(role);
			FilterInvalidChangeObjects(role);
		}

		private void FilterInvalidChangeObjects(DirectoryRole role)
		{
			try
			{
				if (role.Members == null || !role.Members.Any())
				{
					return;
				}
				if (membershipFilter == null)
				{
					return;
				}
				List<Guid> filteredMembers = membershipFilter.Filter(role.Members).ToList();
				// Members is replaced only after the filter has fully run, so an exception leaves
				// the role's list as it was.
				role.Members = filteredMembers;
			}
			catch (Exception ex)
			{
				Guid roleId = role.ObjectId;
				Trace.TraceError("[DirectoryRoleResolver] Failed to resolve members for role: " + roleId.ToString() + ". Error: " + ex.ToString());
			}
		}

		private void ResolveGroupMembers(DirectoryRole role)
		{
			int index;
			try
			{
				if (role.Members == null || !role.Members.Any())
				{
					return;
				}
				

				if (groupObjectIdMap == null)
				{
					return;
				}

				// The original members are kept, including the group ids themselves, because
				// expansion only adds to them.
				List<Guid> members = new List<Guid>(role.Members);

				List<Guid> foundChildGroupMembers = new List<Guid>();
				for (index = role.Members.Count - 1; index >= 0; index--)
				{
					Guid memberId = role.Members[index];
					Group group;
					// Only groups found in the map with a non-empty member list contribute. Only
					// their direct members are added, and a nested group's own members are not
					// expanded further.
					if (!groupObjectIdMap.TryGetFirst(memberId, out group) ||
					    group.Members == null || !group.Members.Any())
					{
						continue;
					}

					foundChildGroupMembers.AddRange(group.Members);
				}

				if (foundChildGroupMembers.Count == 0)
				{
					return;
				}
				
				// The set drops duplicates. For example, members [A, G] with G holding [A, B]
				// become {A, G, B}. The resulting order is not guaranteed to match the original
				// list.
				HashSet<Guid> membersWithChildGroupMembers = new HashSet<Guid>(members);
				foreach (Guid foundMember in foundChildGroupMembers)
				{
					membersWithChildGroupMembers.Add(foundMember);
				}
				role.Members = membersWithChildGroupMembers.ToList();
			}
			catch (Exception ex)
			{
				// On any exception the error is traced and the role keeps its members unchanged,
				// since Members is assigned only at the end.
				Trace.TraceError("[DirectoryRoleResolver] Failed to resolve members for role: " + role.ObjectId.ToString() + ". Error: " + ex.ToString());
			}
		}

		#region ISnapshotStorage

		public override IEnumerable<DirectoryRole> FindAll(SearchRequest request)
		{
			return SearchInternal(request, false);
		}

		public override DirectoryRole FindOne(SearchRequest request)
		{
			// FindOne passes fastEnd as true and FindAll passes false; here only the first result,
			// or null, is kept.
			DirectoryRole role = SearchInternal(request, true).FirstOrDefault();
			return role;
		}

		private IEnumerable<DirectoryRole> SearchInternal(SearchRequest request, bool fastEnd)
		{
			// A request without criteria matches nothing. Otherwise only the first criterion is
			// used, and it is passed to SearchObjectId.
			if (!request.Criteria.Any())
			{
				return new List<DirectoryRole>();
			}

			List<DirectoryRole> roles = SnapshotStorageSearcher.SearchObjectId(map, request.Criteria.First(), fastEnd);
			foreach (DirectoryRole role in roles)
			{
				ResolveRoleMembers(role);
			}

			return roles;
		}

		public override IEnumerator<DirectoryRole> GetEnumerator()
		{
			return GetEnumeratorWithTemplates().GetEnumerator();
		}

		private IEnumerable<DirectoryRole> GetEnumeratorWithTemplates()
		{
			if (templates == null)
			{
				return GetFilteredEnumerator();
			}

			return FillEmptyRoleTemplates(GetFilteredEnumerator());
		}

		/// <summary>
		/// Method processes storage enumerable and puts information from the filtered object to output enumeration
		/// </summary>
		/// <returns>Filtered storage objects</returns>
		private IEnumerable<DirectoryRole> GetFilteredEnumerator()
		{
			// Enumeration is lazy: members are resolved for each role as it is yielded, so each
			// new enumeration repeats the work.
			foreach (DirectoryRole role in map)
			{
				ResolveRoleMembers(role);
				yield return role;
			}
		}

		/// <summary>
		/// Adds roles from templates enumeration that do not exist in specified roles enumeration
		/// </summary>
		private IEnumerable<DirectoryRole> FillEmptyRoleTemplates(IEnumerable<DirectoryRole> roles)
		{
			HashSet<Guid> existingIds = new HashSet<Guid>();
			foreach (DirectoryRole role in roles)
			{
				Guid id;
				// A role whose RoleTemplateId is not a GUID is still yielded, but it marks no
				// template as used.
				if (Guid.TryParse(role.RoleTemplateId, out id))
				{
					existingIds.Add(id);
				}

				yield return role;
			}

			// This loop runs only after every stored role has been yielded, because the set of
			// used template ids must be complete first.
			foreach (DirectoryRoleTemplate template in templates)
			{
				if (existingIds.Contains(template.ObjectId))
				{
					continue;
				}

				// The built role reuses the template's id as both ObjectId and RoleTemplateId, and
				// it is yielded without member resolution.
				DirectoryRole newRole = new DirectoryRole
				{
					ObjectId = template.ObjectId,
					DisplayName = template.DisplayName,
					Description = template.Description,
					RoleTemplateId = template.ObjectId.ToString()
				};
				Trace.TraceInformation("Got a new Role: RoleTemplateId: " + newRole.RoleTemplateId + "; Display name: " + (newRole.DisplayName ?? string.Empty) + " from template");

				yield return newRole;
			}
		}

		#endregion
	}
}
