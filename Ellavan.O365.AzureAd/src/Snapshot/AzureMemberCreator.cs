/*
 * Maps a group member to a BasicMember carrying its object id and the name of its member type enum
 * value.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	class AzureMemberCreator : IMemberCreator<GroupMember>
	{
		public BasicMember Create(GroupMember groupMembership)
		{
			ObjectType objectType = groupMembership.MemberType;

			var basicMember = new BasicMember()
			{
				ObjectGuid = groupMembership.ObjectId,
				ObjectType = objectType.ToString()
			};

			return basicMember;
		}
	}
}
