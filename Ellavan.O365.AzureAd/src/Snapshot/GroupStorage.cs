/*
 * Serves snapshot groups from a map keyed by object id, optionally dropping groups an IFilter
 * rejects and attaching member lists from a separate membership storage. FindAll and FindOne
 * search by one criterion, enumeration walks the whole map, and all three paths pass through
 * FilterAndAddMembers. That method is a lazy iterator, so filtering and the membership lookup
 * happen only as the caller iterates, one group at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Auditing.Services;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
   public class GroupStorage : SnapshotStorage<Group>
   {
      private readonly SnapshotStorage<GroupMembership> _membershipStorage;
      private readonly IFileDataMap<Guid, Group> _objectIdMap;
      private readonly IFilter<Group> _filter;

      /// <summary>
      /// Filter and membership storage are optional; with null for either, no groups are dropped or
      /// no members are added.
      /// </summary>
      public GroupStorage(IFileDataMap<Guid, Group> objectIdMap,
                          IFilter<Group> filter = null,
                          SnapshotStorage<GroupMembership> membershipStorage = null)
      {
         _objectIdMap = objectIdMap;
         _filter = filter;
         _membershipStorage = membershipStorage;
      }

      public override IEnumerable<Group> FindAll(SearchRequest request)
      {
         return FindGroups(request, false);
      }

      public override Group FindOne(SearchRequest request)
      {
         return FindGroups(request, true).FirstOrDefault();
      }

      private IEnumerable<Group> FindGroups(SearchRequest request, bool findFirst)
      {
         // Only the first criterion is used; a request with no criteria yields an empty list
         // rather than every group.
         if (request.Criteria.Any())
         {
            var groups = SnapshotStorageSearcher.SearchObjectId(_objectIdMap, request.Criteria.First(), findFirst);
            return FilterAndAddMembers(groups);
         }

         return new List<Group>();
      }

      public override IEnumerator<Group> GetEnumerator()
      {
         return FilterAndAddMembers(GetGroups()).GetEnumerator();
      }

      private IEnumerable<Group> FilterAndAddMembers(IEnumerable<Group> groups)
      {
         if (groups == null)
         {
            yield break;
         }

         foreach (Group t in groups)
         {
            // A true result from Filter means the group is skipped, not kept.
            if (_filter != null && _filter.Filter(t))
            {
               continue;
            }

            AddMembership(t);
            yield return t;
         }
      }

      private IEnumerable<Group> GetGroups()
      {
         return _objectIdMap;
      }

      private void AddMembership(Group group)
      {
         AddObjectMembership(group);
      }

      private void AddObjectMembership(Group group)
      {
         if (_membershipStorage != null)
         {
            var request = new SearchRequest();
            var criteria = SearchCriteria.CreateObjectIdCriteria(group.ObjectId);
            request.Criteria.Add(criteria);
            // The membership record is found by the group's own object id, and its members are
            // appended to MembersEx on the group instance being yielded.
            var membership = _membershipStorage.FindOne(request);
            if (membership != null)
            {
               group.MembersEx.AddRange(membership.Members);
            }
         }
      }
   }
}
