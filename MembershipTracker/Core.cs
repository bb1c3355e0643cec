// Membership tracker core, written from the callers in 011 Ellavan.ADA.Common (members called only):
// the tracker reads each user's groups from Active Directory and keeps a history of memberships in a
// SQLite file; a new membership record is written only when the user's group set changes.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Text;
using MembershipTracker.AD;
using MembershipTracker.Data;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Core;
using MembershipTracker.Interfaces.Data;

namespace MembershipTracker.ErrorCollector
{
	public enum RefreshInfoGroup
	{
		Undefined,
		All,
		Domain,
		DomainController,
		Forest,
		GlobalCatalog,
		Database,
		User
	}

	public class RefreshError
	{
		public RefreshError(RefreshInfoGroup group, Exception exception)
		{
			Group = group;
			Exception = exception;
		}

		public RefreshInfoGroup Group { get; private set; }
		public Exception Exception { get; private set; }
	}
}

namespace MembershipTracker.Interfaces.Core
{
	public interface IRefreshResult
	{
		IList<RefreshError> Errors { get; }
	}

	public interface IMembershipHistoryTracker : IDisposable
	{
		bool IsMemberOf(IUser user, IGroup group);
		IRefreshResult RefreshMembership(IEnumerable<IUser> users);
		IUserMembership GetMembership(IUser user);
		IUserMembership GetMembership(Guid membershipId);
		void ClearMembershipHistory();
		void UploadToSSRSDB(SQLDBConnectionSettings settings);
	}
}

namespace MembershipTracker.AD
{
	public class ADCredentials
	{
		public ADCredentials(string userName, string password)
		{
			UserName = userName;
			Password = password;
		}

		public string UserName { get; private set; }
		public string Password { get; private set; }
	}

	/// <summary>Reads a user's SID and security groups (tokenGroups) from the directory.</summary>
	public class DirectoryMembershipSource
	{
		private readonly IList<string> _roots;
		private readonly ADCredentials _credentials;

		public DirectoryMembershipSource(IList<string> roots, RefreshInfoGroup errorGroup, ADCredentials credentials)
		{
			_roots = roots;
			_credentials = credentials;
			ErrorGroup = errorGroup;
		}

		public RefreshInfoGroup ErrorGroup { get; private set; }

		public IUser2 ReadGroups(IUser user, out IList<IGroup2> groups)
		{
			Exception last = null;
			foreach (var root in _roots)
			{
				try
				{
					return ReadGroups(root, user, out groups);
				}
				catch (Exception ex)
				{
					last = ex;
				}
			}
			throw last ?? new InvalidOperationException("No directory server to read membership from.");
		}

		private IUser2 ReadGroups(string root, IUser user, out IList<IGroup2> groups)
		{
			var userName = string.IsNullOrEmpty(_credentials?.UserName) ? null : _credentials.UserName;
			using (var rootEntry = new DirectoryEntry(root, userName, userName == null ? null : _credentials.Password))
			using (var searcher = new DirectorySearcher(rootEntry, "(&(objectCategory=person)(sAMAccountName=" + Escape(user.UserName) + "))", new[] { "objectSid" }))
			{
				var found = searcher.FindOne();
				if (found == null)
					throw new InvalidOperationException(string.Format(@"Account {0}\{1} is not found in {2}.", user.DomainName, user.UserName, root));

				var sid = new SecurityIdentifier((byte[])found.Properties["objectSid"][0], 0).Value;
				groups = new List<IGroup2>();
				using (var entry = found.GetDirectoryEntry())
				{
					entry.RefreshCache(new[] { "tokenGroups" });
					foreach (byte[] groupSidBytes in entry.Properties["tokenGroups"])
					{
						var groupSid = new SecurityIdentifier(groupSidBytes, 0);
						string domain = string.Empty, name = groupSid.Value;
						try
						{
							var account = groupSid.Translate(typeof(NTAccount)).Value;
							var slash = account.IndexOf('\\');
							domain = slash > 0 ? account.Substring(0, slash) : string.Empty;
							name = account.Substring(slash + 1);
						}
						catch (IdentityNotMappedException)
						{
						}
						groups.Add(new Group(name, groupSid.Value, domain));
					}
				}
				return new User(user.UserName, string.Empty, user.DomainName, sid);
			}
		}

		private static string Escape(string value)
		{
			var sb = new StringBuilder();
			foreach (var c in value)
			{
				if (c == '*' || c == '(' || c == ')' || c == '\\' || c == '\0')
					sb.AppendFormat("\\{0:x2}", (int)c);
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
	}
}

namespace MembershipTracker
{
	public static class MembershipTrackerCoreFactory
	{
		public static IMembershipHistoryTracker GetDomainControllerMembershipTracker(string databasePath, IList<string> dcAddresses, ADCredentials credentials)
		{
			return new MembershipHistoryTracker(databasePath, new DirectoryMembershipSource(dcAddresses.Select(a => "GC://" + a).ToList(), RefreshInfoGroup.GlobalCatalog, credentials));
		}

		public static IMembershipHistoryTracker GetForestMembershipTracker(string domainName, string databasePath, ADCredentials credentials)
		{
			return new MembershipHistoryTracker(databasePath, new DirectoryMembershipSource(new[] { "GC://" + domainName }, RefreshInfoGroup.Forest, credentials));
		}

		public static IMembershipHistoryTracker GetAuditingDomainMembershipTracker(string domainName, string databasePath, ADCredentials credentials)
		{
			return new MembershipHistoryTracker(databasePath, new DirectoryMembershipSource(new[] { "LDAP://" + domainName }, RefreshInfoGroup.Domain, credentials));
		}
	}

	internal class RefreshResult : IRefreshResult
	{
		public IList<RefreshError> Errors { get; } = new List<RefreshError>();
	}

	/// <summary>Membership history kept in a SQLite file; one record per change of a user's groups.</summary>
	public class MembershipHistoryTracker : IMembershipHistoryTracker
	{
		private readonly DirectoryMembershipSource _source;
		private SQLiteConnection _connection;

		public MembershipHistoryTracker(string databasePath, DirectoryMembershipSource source)
		{
			_source = source;
			_connection = new SQLiteConnection("Data Source=" + databasePath);
			_connection.Open();
			Execute(@"CREATE TABLE IF NOT EXISTS Memberships (Id TEXT PRIMARY KEY, UserName TEXT NOT NULL, Domain TEXT NOT NULL, UserSid TEXT, CollectionTime INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS Groups (Id TEXT PRIMARY KEY, GroupName TEXT NOT NULL, GroupSid TEXT, Domain TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS MembershipGroups (MembershipId TEXT NOT NULL, GroupId TEXT NOT NULL);");
		}

		public IRefreshResult RefreshMembership(IEnumerable<IUser> users)
		{
			var result = new RefreshResult();
			foreach (var user in users)
			{
				IList<IGroup2> groups;
				IUser2 resolved;
				try
				{
					resolved = _source.ReadGroups(user, out groups);
				}
				catch (Exception ex)
				{
					result.Errors.Add(new RefreshError(_source.ErrorGroup, ex));
					continue;
				}

				try
				{
					var last = GetMembership(user);
					var comparer = new GroupComparer();
					if (last != null && last.Groups.Count == groups.Count && groups.All(g => last.Groups.Any(m => comparer.Equals(m.Group, g))))
						continue;
					Store(resolved, groups);
				}
				catch (Exception ex)
				{
					result.Errors.Add(new RefreshError(RefreshInfoGroup.Database, ex));
				}
			}
			return result;
		}

		private void Store(IUser2 user, IList<IGroup2> groups)
		{
			using (var tx = _connection.BeginTransaction())
			{
				var membershipId = Guid.NewGuid().ToString();
				Execute("INSERT INTO Memberships (Id, UserName, Domain, UserSid, CollectionTime) VALUES (@id, @name, @domain, @sid, @time)",
					"@id", membershipId, "@name", user.UserName, "@domain", user.DomainName, "@sid", user.UserSid, "@time", DateTime.UtcNow.ToFileTimeUtc());
				foreach (var group in groups)
				{
					var groupId = Scalar("SELECT Id FROM Groups WHERE GroupName = @name COLLATE NOCASE AND Domain = @domain COLLATE NOCASE", "@name", group.GroupName, "@domain", group.Domain) as string;
					if (groupId == null)
					{
						groupId = Guid.NewGuid().ToString();
						Execute("INSERT INTO Groups (Id, GroupName, GroupSid, Domain) VALUES (@id, @name, @sid, @domain)", "@id", groupId, "@name", group.GroupName, "@sid", group.GroupSid, "@domain", group.Domain);
					}
					Execute("INSERT INTO MembershipGroups (MembershipId, GroupId) VALUES (@m, @g)", "@m", membershipId, "@g", groupId);
				}
				tx.Commit();
			}
		}

		public IUserMembership GetMembership(IUser user)
		{
			if (user == null)
				return null;
			var id = Scalar("SELECT Id FROM Memberships WHERE UserName = @name COLLATE NOCASE AND Domain = @domain COLLATE NOCASE ORDER BY CollectionTime DESC LIMIT 1",
				"@name", user.UserName, "@domain", user.DomainName) as string;
			return id == null ? null : GetMembership(new Guid(id));
		}

		public IUserMembership GetMembership(Guid membershipId)
		{
			IUser2 user;
			DateTime time;
			using (var cmd = Command("SELECT UserName, Domain, UserSid, CollectionTime FROM Memberships WHERE Id = @id", "@id", membershipId.ToString()))
			using (var reader = cmd.ExecuteReader())
			{
				if (!reader.Read())
					return null;
				user = new User(reader.GetString(0), string.Empty, reader.GetString(1), reader.IsDBNull(2) ? string.Empty : reader.GetString(2));
				time = DateTime.FromFileTimeUtc(reader.GetInt64(3));
			}

			var groups = new List<IGroupMembership>();
			using (var cmd = Command("SELECT g.Id, g.GroupName, g.GroupSid, g.Domain FROM MembershipGroups mg JOIN Groups g ON g.Id = mg.GroupId WHERE mg.MembershipId = @id", "@id", membershipId.ToString()))
			using (var reader = cmd.ExecuteReader())
			{
				while (reader.Read())
					groups.Add(new GroupMembership(new Guid(reader.GetString(0)), new Group(reader.GetString(1), reader.IsDBNull(2) ? string.Empty : reader.GetString(2), reader.GetString(3))));
			}
			return new UserMembership(membershipId, user, time, groups);
		}

		public bool IsMemberOf(IUser user, IGroup group)
		{
			using (var membership = GetMembership(user))
			{
				return membership != null && membership.Groups.Any(m =>
					string.Equals(m.Group.GroupName, group.GroupName, StringComparison.OrdinalIgnoreCase) &&
					string.Equals(m.Group.Domain, group.Domain, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>Keeps only the latest membership of each user.</summary>
		public void ClearMembershipHistory()
		{
			Execute(@"DELETE FROM Memberships WHERE CollectionTime < (SELECT MAX(m.CollectionTime) FROM Memberships m WHERE m.UserName = Memberships.UserName COLLATE NOCASE AND m.Domain = Memberships.Domain COLLATE NOCASE);
DELETE FROM MembershipGroups WHERE MembershipId NOT IN (SELECT Id FROM Memberships);
DELETE FROM Groups WHERE Id NOT IN (SELECT GroupId FROM MembershipGroups);");
		}

		/// <summary>Copies the membership history into the reporting database on SQL Server.</summary>
		public void UploadToSSRSDB(SQLDBConnectionSettings settings)
		{
			using (var sql = new SqlConnection(settings.ConnectionString))
			{
				sql.Open();
				using (var create = new SqlCommand(@"IF OBJECT_ID('dbo.MembershipHistory') IS NULL
CREATE TABLE dbo.MembershipHistory (MembershipId UNIQUEIDENTIFIER NOT NULL, UserName NVARCHAR(256) NOT NULL, Domain NVARCHAR(256) NOT NULL, UserSid NVARCHAR(256) NULL,
CollectionTime DATETIME NOT NULL, GroupId UNIQUEIDENTIFIER NULL, GroupName NVARCHAR(256) NULL, GroupSid NVARCHAR(256) NULL, GroupDomain NVARCHAR(256) NULL)", sql))
					create.ExecuteNonQuery();

				using (var cmd = Command(@"SELECT m.Id, m.UserName, m.Domain, m.UserSid, m.CollectionTime, g.Id, g.GroupName, g.GroupSid, g.Domain
FROM Memberships m LEFT JOIN MembershipGroups mg ON mg.MembershipId = m.Id LEFT JOIN Groups g ON g.Id = mg.GroupId"))
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						using (var insert = new SqlCommand(@"IF NOT EXISTS (SELECT 1 FROM dbo.MembershipHistory WHERE MembershipId = @m AND ((GroupId IS NULL AND @g IS NULL) OR GroupId = @g))
INSERT INTO dbo.MembershipHistory VALUES (@m, @user, @domain, @sid, @time, @g, @gname, @gsid, @gdomain)", sql))
						{
							insert.Parameters.AddWithValue("@m", new Guid(reader.GetString(0)));
							insert.Parameters.AddWithValue("@user", reader.GetString(1));
							insert.Parameters.AddWithValue("@domain", reader.GetString(2));
							insert.Parameters.AddWithValue("@sid", reader.IsDBNull(3) ? (object)DBNull.Value : reader.GetString(3));
							insert.Parameters.AddWithValue("@time", DateTime.FromFileTimeUtc(reader.GetInt64(4)));
							insert.Parameters.AddWithValue("@g", reader.IsDBNull(5) ? (object)DBNull.Value : new Guid(reader.GetString(5)));
							insert.Parameters.AddWithValue("@gname", reader.IsDBNull(6) ? (object)DBNull.Value : reader.GetString(6));
							insert.Parameters.AddWithValue("@gsid", reader.IsDBNull(7) ? (object)DBNull.Value : reader.GetString(7));
							insert.Parameters.AddWithValue("@gdomain", reader.IsDBNull(8) ? (object)DBNull.Value : reader.GetString(8));
							insert.ExecuteNonQuery();
						}
					}
				}
			}
		}

		private SQLiteCommand Command(string text, params object[] parameters)
		{
			var cmd = new SQLiteCommand(text, _connection);
			for (int i = 0; i < parameters.Length; i += 2)
				cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
			return cmd;
		}

		private void Execute(string text, params object[] parameters)
		{
			using (var cmd = Command(text, parameters))
				cmd.ExecuteNonQuery();
		}

		private object Scalar(string text, params object[] parameters)
		{
			using (var cmd = Command(text, parameters))
				return cmd.ExecuteScalar();
		}

		public void Dispose()
		{
			if (_connection != null)
			{
				_connection.Dispose();
				_connection = null;
			}
		}
	}
}
