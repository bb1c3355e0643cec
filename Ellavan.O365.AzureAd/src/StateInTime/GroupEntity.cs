/*
 * Holds one Azure AD group's identity and descriptive fields as a state-in-time entity, which
 * GroupEntityStorage fills and turns into table rows.
 */
using System;

using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.StateInTime
{
	public class GroupEntity : StateInTimeEntity
	{

		public Guid ObjectId
		{
			get;
			set;
		}

		public string DisplayName
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}
		public int GroupType
		{
			get;
			set;
		}

		public DateTime CreationDate
		{
			get;
			set;
		}

		public string MembershipRule
		{
			get;
			set;
		}
	}
}
