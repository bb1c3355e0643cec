// Legacy membership reader (Ellavan.MembershipTracker.*), written from the callers in 011 Ellavan.ADA.Common
// (members called only). It reads, without refreshing, the membership history file the tracker writes.
using System;
using System.Collections.Generic;
using System.Linq;
using MembershipTracker;
using Ellavan.MembershipTracker.Interfaces.Data;

namespace Ellavan.MembershipTracker.Interfaces.Data
{
	public interface IUser : global::MembershipTracker.Interfaces.Data.IUser
	{
	}

	public interface IGroup : global::MembershipTracker.Interfaces.Data.IGroup
	{
	}
}

namespace Ellavan.MembershipTracker.Data
{
	public class User : global::MembershipTracker.Data.User, IUser
	{
		public User(string userName, string alternateName, string domainName)
			: base(userName, alternateName, domainName)
		{
		}
	}

	public class Group : global::MembershipTracker.Data.Group, IGroup
	{
		public Group(string groupName, string groupSid, string domain)
			: base(groupName, groupSid, domain)
		{
		}
	}
}

namespace Ellavan.MembershipTracker.Legacy
{
	public interface ILegacyUserMembership : IDisposable
	{
		DateTime CollectionTime { get; }
		IList<global::MembershipTracker.Interfaces.Data.IGroup2> Groups { get; }
		global::MembershipTracker.Interfaces.Data.IUser2 User { get; }
		Guid UserMembershipGuid { get; }
	}

	public interface ILegacyMembershipHistoryTracker : IDisposable
	{
		ILegacyUserMembership GetMembership(Guid membershipId);
		ILegacyUserMembership GetMembership(IUser user);
	}

	public static class LegacyMembershipTrackerCoreFactory
	{
		public static ILegacyMembershipHistoryTracker GetLegacyMembershipTracker(string databaseName)
		{
			return new LegacyMembershipHistoryTracker(new MembershipHistoryTracker(databaseName, null));
		}
	}

	internal class LegacyMembershipHistoryTracker : ILegacyMembershipHistoryTracker
	{
		private readonly MembershipHistoryTracker _tracker;

		public LegacyMembershipHistoryTracker(MembershipHistoryTracker tracker)
		{
			_tracker = tracker;
		}

		public ILegacyUserMembership GetMembership(Guid membershipId)
		{
			return Convert(_tracker.GetMembership(membershipId));
		}

		public ILegacyUserMembership GetMembership(IUser user)
		{
			return Convert(_tracker.GetMembership(user));
		}

		private static ILegacyUserMembership Convert(global::MembershipTracker.Interfaces.Data.IUserMembership membership)
		{
			return membership == null ? null : new LegacyUserMembership(membership);
		}

		public void Dispose()
		{
			_tracker.Dispose();
		}
	}

	internal class LegacyUserMembership : ILegacyUserMembership
	{
		public LegacyUserMembership(global::MembershipTracker.Interfaces.Data.IUserMembership membership)
		{
			CollectionTime = membership.CollectionTime;
			Groups = membership.Groups.Select(g => g.Group).ToList();
			User = membership.User;
			UserMembershipGuid = membership.UserMembershipGuid;
		}

		public DateTime CollectionTime { get; private set; }
		public IList<global::MembershipTracker.Interfaces.Data.IGroup2> Groups { get; private set; }
		public global::MembershipTracker.Interfaces.Data.IUser2 User { get; private set; }
		public Guid UserMembershipGuid { get; private set; }

		public void Dispose()
		{
		}
	}
}
