/*
 * Holds one group's place in a membership tree: tree id, Left and Right bounds, name and type.
 */
using System;

namespace Ellavan.O365.AzureAd.StateInTime
{
	public class GroupMembershipEntity : StateInTimeEntity
	{


		public Guid ObjectId { get; set; }

		public long TreeId { get; set; }

		public int Left { get; set; }

		public int Right { get; set; }

		public string DisplayName { get; set; }

		public int GroupType { get; set; }

	}
}
