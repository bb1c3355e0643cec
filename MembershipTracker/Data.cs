// Membership tracker data types, written from the callers in 011 Ellavan.ADA.Common (members called only).
using System;
using System.Collections.Generic;
using MembershipTracker.Interfaces.Data;

namespace MembershipTracker.Interfaces.Data
{
	public interface IUser
	{
		string UserName { get; }
		string DomainName { get; }
	}

	public interface IUser2 : IUser
	{
		string UserSid { get; }
	}

	public interface IGroup
	{
		string GroupName { get; }
		string GroupSid { get; }
		string Domain { get; }
	}

	public interface IGroup2 : IGroup
	{
	}

	public interface IGroupMembership
	{
		Guid Id { get; }
		IGroup2 Group { get; }
	}

	public interface IUserMembership : IDisposable
	{
		DateTime CollectionTime { get; }
		IList<IGroupMembership> Groups { get; }
		IUser2 User { get; }
		Guid UserMembershipGuid { get; }
	}
}

namespace MembershipTracker.Data
{
	public class User : IUser2
	{
		public User(string userName, string alternateName, string domainName)
			: this(userName, alternateName, domainName, string.Empty)
		{
		}

		public User(string userName, string alternateName, string domainName, string userSid)
		{
			UserName = userName;
			AlternateName = alternateName;
			DomainName = domainName;
			UserSid = userSid;
		}

		public string UserName { get; private set; }
		public string AlternateName { get; private set; }
		public string DomainName { get; private set; }
		public string UserSid { get; private set; }
	}

	public class Group : IGroup2
	{
		public Group(string groupName, string groupSid, string domain)
		{
			GroupName = groupName;
			GroupSid = groupSid;
			Domain = domain;
		}

		public string GroupName { get; private set; }
		public string GroupSid { get; private set; }
		public string Domain { get; private set; }
	}

	public class GroupMembership : IGroupMembership
	{
		public GroupMembership(Guid id, IGroup2 group)
		{
			Id = id;
			Group = group;
		}

		public Guid Id { get; private set; }
		public IGroup2 Group { get; private set; }
	}

	/// <summary>Groups are equal when domain and name match ignoring case.</summary>
	public class GroupComparer : IEqualityComparer<IGroup2>
	{
		public bool Equals(IGroup2 x, IGroup2 y)
		{
			if (ReferenceEquals(x, y)) return true;
			if (x == null || y == null) return false;
			return string.Equals(x.Domain, y.Domain, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(x.GroupName, y.GroupName, StringComparison.OrdinalIgnoreCase);
		}

		public int GetHashCode(IGroup2 group)
		{
			return (group.Domain ?? string.Empty).ToUpperInvariant().GetHashCode() ^ (group.GroupName ?? string.Empty).ToUpperInvariant().GetHashCode();
		}
	}

	public class UserMembership : IUserMembership
	{
		public UserMembership(Guid id, IUser2 user, DateTime collectionTime, IList<IGroupMembership> groups)
		{
			UserMembershipGuid = id;
			User = user;
			CollectionTime = collectionTime;
			Groups = groups;
		}

		public DateTime CollectionTime { get; private set; }
		public IList<IGroupMembership> Groups { get; private set; }
		public IUser2 User { get; private set; }
		public Guid UserMembershipGuid { get; private set; }

		public void Dispose()
		{
		}
	}

	/// <summary>Where UploadToSSRSDB writes the membership history (SQL Server).</summary>
	public class SQLDBConnectionSettings
	{
		public string ConnectionString { get; set; }
	}
}
