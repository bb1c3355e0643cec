/*
 * Serves teams from a snapshot through id maps: by object id, by internal string id, or by
 * enumerating every team. An optional filter drops teams at each entry point. When membership and
 * ownership maps are present, each returned team is rebuilt in place so its Owners come from the
 * ownership map and its Members from the membership map, without the owners. Only the first search
 * criterion is used.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Ellavan.Auditing.Services;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class TeamsStorage : SnapshotStorage<Team>
	{
		private readonly IFilter<Team> filter;
		private readonly IFileDataMap<Guid, Team> objectIdMap;
		private readonly IFileDataMap<string, Team> internalIdMap;
		private readonly IFileDataMap<Guid, TeamMembership> membershipIdMap;
		private readonly IFileDataMap<Guid, TeamMembership> ownershipIdMap;

		public TeamsStorage(IFileDataMap<Guid, Team> objectIdMap, IFileDataMap<string, Team> internalIdMap, IFileDataMap<Guid, TeamMembership> membershipIdMap, IFileDataMap<Guid, TeamMembership> ownershipIdMap, IFilter<Team> filter = null)
		{
			this.objectIdMap = objectIdMap;
			this.internalIdMap = internalIdMap;
			this.membershipIdMap = membershipIdMap;
			this.ownershipIdMap = ownershipIdMap;
			this.filter = filter;
		}

		/// <summary>
		/// Leaves both membership maps null, so CombineDetails does nothing and teams keep their
		/// stored members and owners.
		/// </summary>
		public TeamsStorage(IFileDataMap<Guid, Team> objectIdMap, IFileDataMap<string, Team> internalIdMap, IFilter<Team> filter = null)
		{
			this.objectIdMap = objectIdMap;
			this.internalIdMap = internalIdMap;
			this.filter = filter;
		}
		
		public override Team FindOne(SearchRequest request)
		{
			// Passes allowUnprocessed to the searcher and keeps just the first match, or null when
			// none is found.
			return FindByCriteria(request, allowUnprocessed: true).FirstOrDefault();
		}

		public override IEnumerable<Team> FindAll(SearchRequest request)
		{
			return FindByCriteria(request);
		}

		private IEnumerable<Team> FindByCriteria(SearchRequest request, bool allowUnprocessed = false)
		{
			// Empty criteria give an empty list rather than an error.
			if (!request.Criteria.Any())
				return new List<Team>();

			var byObjectId = SnapshotStorageSearcher.SearchObjectId(objectIdMap, request.Criteria.First(), allowUnprocessed);
			// The filter works on the whole result list; with no filter, the searcher's list is
			// returned as is.
			List<Team> results = filter != null ? filter.Filter(byObjectId).ToList() : byObjectId;
			foreach (Team team in results)
			{
				CombineDetails(team);
			}
			return results;
		}

		public Team FindByInternalId(SearchRequest request)
		{
			if (!request.Criteria.Any())
				return null;

			SearchCriteria criteria = request.Criteria.First();
			if (criteria.SearchedAttribute == SearchedAttribute.ObjectId)
			{
				if (criteria.Value.ValueType == ValueType.String)
				{
					if (internalIdMap.TryGetFirst(criteria.Value.GetString(), out Team result))
					{
						result = filter != null ? filter.Filter(new[] {result})
							.FirstOrDefault() : result;
						if (result != null)
							CombineDetails(result);
					}
					return result;
				}
			}
			// Reached when the first criterion is not ObjectId or its value is not a string.
			throw new ArgumentException();
		}

		public override IEnumerator<Team> GetEnumerator()
		{
			return GetEnumeratorExtended().GetEnumerator();
		}

		private IEnumerable<Team> GetEnumeratorExtended()
		{
			foreach (Team snapshotEntity in objectIdMap)
			{
				// Runs lazily, one team per step; the single-item filter overload decides whether
				// the team is skipped before it is rebuilt.
				if (filter != null && !filter.Filter(snapshotEntity))
					continue;
				CombineDetails(snapshotEntity);
				yield return snapshotEntity;
			}
		}

		private void CombineDetails(Team team)
		{
			if (membershipIdMap == null || ownershipIdMap == null)
				return;

			// Both entries must exist for the team; if either map lacks the team's object id, the
			// team is left as loaded.
			if (!membershipIdMap.TryGetFirst(team.ObjectId, out TeamMembership membership) 
			    || !ownershipIdMap.TryGetFirst(team.ObjectId, out TeamMembership ownership))
				return;

			// Owners are removed from the member list. For example, membership {A, B, C} with
			// ownership {B} gives Members {A, C} and Owners {B}. Clearing first keeps repeat
			// lookups of the same Team object from piling up entries.
			var owners = new HashSet<Guid>(ownership.Members.Select(m => m.ObjectId));
			team.Members.Clear();
			team.Members.AddRange(membership.Members.Where(m => !owners.Contains(m.ObjectId)));
			team.Owners.Clear();
			team.Owners.AddRange(ownership.Members);
		}
	}
}
