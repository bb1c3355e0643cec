/*
 * Copies a Group's display name and object id into a new GroupMembership of the given type with an
 * empty member list; the group's own Members are not carried over.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    using System.Collections.Generic;

    internal class GroupMembershipCreator
    {
        public static GroupMembership CreateGroupMembership(Group group, GroupType groupType)
        {
            return new GroupMembership()
            {
                DisplayName = group.DisplayName,
                ObjectId = group.ObjectId,
                GroupType = groupType,
                Members = new System.Collections.Generic.List<GroupMember>()
            };
        }
    }
}
