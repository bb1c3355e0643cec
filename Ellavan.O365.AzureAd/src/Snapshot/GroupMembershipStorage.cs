/*
 * Answers snapshot queries over group memberships kept in one file map per group type. Lookups by
 * object id go through a composite of per-type storages built once in the constructor. Lookups by
 * group type return that type's map directly, and enumeration walks the composite.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.Common.Services;

    internal class GroupMembershipStorage : SnapshotStorage<GroupMembership>
    {
        private readonly System.Collections.Generic.IDictionary<GroupType, IFileDataMap<Guid, GroupMembership>> groupMembershipStorages;

        private readonly SnapshotStorage<GroupMembership> snapshotStorage;

        public GroupMembershipStorage(System.Collections.Generic.IDictionary<GroupType, IFileDataMap<Guid, GroupMembership>> storages)
        {
            this.groupMembershipStorages = storages;

            // Each per-type map is wrapped so that object-id searches cover all types through one
            // composite.
            List<SnapshotStorage<GroupMembership>> tmp = new List<SnapshotStorage<GroupMembership>>();

            foreach (var storage in this.groupMembershipStorages.Values)
            {
                tmp.Add(new ObjectIdMapSnapshotStorage<GroupMembership>(storage, null));
            }

            this.snapshotStorage = new CompositeSnapshotStorage<GroupMembership>(tmp);
        }

        public override GroupMembership FindOne(SearchRequest request)
        {
            return this.Search(request, true).FirstOrDefault();
        }

        public override IEnumerable<GroupMembership> FindAll(SearchRequest request)
        {
            return this.Search(request, false);
        }

        private IEnumerable<GroupMembership> Search(SearchRequest request, bool returnFirst)
        {
            // Only the first criterion is examined; a request with no criteria gives an empty
            // result rather than everything.
            if (!request.Criteria.Any())
            {
                return new List<GroupMembership>();
            }

            var reguest = request.Criteria.FirstOrDefault();

            if (reguest.SearchedAttribute == SearchedAttribute.ObjectId)
            {
                if (reguest.Value.ValueType == ValueType.Guid)
                {
                    // The whole request, not just its first criterion, is passed on to the
                    // composite.
                    if (!returnFirst)
                    {
                        return this.snapshotStorage.FindAll(request);
                    }
                    else
                    {
                        GroupMembership membership = snapshotStorage.FindOne(request);
                        if (membership == null)
                        {
                            return new List<GroupMembership>();
                        }

                        return new List<GroupMembership>() { membership };
                    }
                }
            }

            if (reguest.SearchedAttribute == SearchedAttribute.GroupType)
            {
                if (reguest.Value.ValueType == ValueType.GroupType)
                {
                    var groupType = reguest.Value.GetGroupType();
                    IFileDataMap<Guid, GroupMembership> data;
                    // A type with no registered map gives an empty result instead of an error.
                    if (!this.groupMembershipStorages.TryGetValue(groupType, out data))
                    {
                        return new List<GroupMembership>();
                    }

                    // The map itself is returned, so FindOne on this path takes that map's first
                    // entry.
                    return data;
                }
            }

            // Any other attribute, or a value type that does not match its attribute (for example
            // an ObjectId given as a non-Guid value), throws ArgumentException.
            throw new ArgumentException();
        }

        public override IEnumerator<GroupMembership> GetEnumerator()
        {
            return this.snapshotStorage.GetEnumerator();
        }
    }
}
