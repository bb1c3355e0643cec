/*
 * Maps a directory Group to a BasicGroup holding its object id, its group type cast to int and a
 * DisplayName property.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	class AzureGroupCreator : IGroupCreator<Group>
	{
		public BasicGroup Create(Group azureGroup)
		{
			var basicGroup = new BasicGroup()
			{
				ObjectGuid = azureGroup.ObjectId,
				GroupType = (int)GroupTypeProvider.GetGroupType(azureGroup)
			};
			basicGroup.Properties.Add("DisplayName", azureGroup.DisplayName);
			
			return basicGroup;
		}
	}
}
