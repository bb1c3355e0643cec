/*
 * Records one member object of a group, with the member's type as an integer code.
 */
using System;

namespace Ellavan.O365.AzureAd.StateInTime
{
	public class GroupMemberEntity : StateInTimeEntity
	{
		public Guid GroupId
		{
			get;
			set;
		}

		public Guid ObjectId
		{
			get;
			set;
		}

		public int ObjectType
		{
			get;
			set;
		}
	}
}
