// The lost half of MembershipSnapshotManager: the object-id map of one group type's membership
// snapshot, read from the map file that CreateWriter wrote beside it.
using System;
using System.Collections.Generic;
using Ellavan.Common.Microsoft.Graph;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
    internal partial class MembershipSnapshotManager
    {
        private IFileDataMap<Guid, GroupMembership> GetIdMap(GroupType groupType)
        {
            Dictionary<Guid, List<long>> map;
            using (var storage = SnapshotMapManger.GetMapStorage<Guid>(CreateIdMapFilePath(groupType)))
            {
                map = storage.Read() ?? new Dictionary<Guid, List<long>>();
            }

            return new FileDataMap<Guid, GroupMembership>(map, CreateFilePath(groupType), CreateSerializer(), new CollectionHandlerStub<GroupMembership>());
        }
    }
}
