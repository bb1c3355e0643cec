using Ellavan.ADA.ActiveDirectory.Services;
using System.Collections.Generic;
using System.Security.Principal;

namespace Ellavan.ADA.Common.MembershipTracking
{
	/// <summary>
	/// Returns fixed values: the same single empty Group for every SID and an always-empty list.
	/// </summary>
	public class MembershipProviderMock : IMembershipProvider
	{
		private readonly List<Group> _groups = new List<Group>();
		private readonly Group _group = new Group();

		public IEnumerable<Group> GetMembership()
		{
			return _groups;
		}

		public Group GetMembership(SecurityIdentifier sid)
		{
			return _group;
		}
	}
}
