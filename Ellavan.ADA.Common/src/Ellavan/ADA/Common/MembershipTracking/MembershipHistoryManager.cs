/*
 * Presents one current membership database and a set of archived ones as a single
 * IMembershipManager. The constructor opens a MembershipManager for every archived database at
 * once, while the current database is opened lazily and cached in _currentDatabase. Lookups by
 * name or id try the current database first and then each archive in turn, returning the first
 * non-null result. Clearing, filling and IsMemberOf use only the current database and do nothing,
 * or return false, while it does not exist. RefreshMembership is the one path that opens the
 * current database without checking that it exists.
 */
using MembershipTracker.Interfaces.Data;
using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.MembershipTracking
{
	public class MembershipHistoryManager : IMembershipManager, IDisposable
	{
		private string _domain;
		private MembershipAuditArchive _archive;
		private readonly AccountInfo _accountInfo;
		/// <summary>
		/// Null until the current database is opened; while the database reports it does not exist
		/// it stays null, so every call checks existence again.
		/// </summary>
		private IMembershipManager _currentDatabase;
		private List<IMembershipManager> _archiveDatabases = new List<IMembershipManager>();

		public MembershipHistoryManager(string domain, MembershipAuditArchive archive, AccountInfo accountInfo)
		{
			_domain = domain;
			_archive = archive;
			_accountInfo = accountInfo;

			OpenDatabaseConnections();
		}

		/// <summary>
		/// Returns null rather than opening a database that does not exist yet; callers treat null
		/// as "nothing recorded".
		/// </summary>
		private IMembershipManager GetCurrentDatabase()
		{
			if (_currentDatabase == null)
			{
				var database = _archive.CurrentMembershipDatabase;
				if (database.Exist == true)
				{
					_currentDatabase = new MembershipManager(_domain, database, _accountInfo);
				}
			}
			return _currentDatabase;
		}

		/// <summary>
		/// Skips the existence check, so a refresh opens the current database even before its file
		/// exists; later GetCurrentDatabase calls then reuse this cached instance.
		/// </summary>
		private IMembershipManager CreateCurrentDatabase()
		{
			if (_currentDatabase == null)
			{
				var database = _archive.CurrentMembershipDatabase;
				_currentDatabase = new MembershipManager(_domain, database, _accountInfo);
			}
			return _currentDatabase;
		}

		private void OpenDatabaseConnections()
		{
			foreach (var database in _archive.GetArchivedMembershipDatabases())
			{
				_archiveDatabases.Add(new MembershipManager(_domain, database, _accountInfo));
			}
		}

		public void ClearMembershipHistory()
		{
			var current = GetCurrentDatabase();
			if (current == null)
			{
				return;
			}

			current.ClearMembershipHistory();
		}

		public void Dispose()
		{
			// Disposes the current database if one is open or now exists, then every archive
			// opened by the constructor.
			GetCurrentDatabase()?.Dispose();
			_archiveDatabases.ForEach(a => a.Dispose());
		}

		public void FillChangesMembership(IEnumerable<Ellavan.ADA.AuditDataModel.IChange> changes)
		{
			var current = GetCurrentDatabase();
			if (current == null)
			{
				return;
			}

			current.FillChangesMembership(changes);
		}

		public IUserMembership GetMembership(string who)
		{
			var membership = GetCurrentDatabase()?.GetMembership(who);

			if (membership != null)
			{
				return membership;
			}

			// Archives are searched in the order GetArchivedMembershipDatabases returned them; if
			// none has the user, the null from the last one is returned.
			foreach (var archiveDatabase in _archiveDatabases)
			{
				membership = archiveDatabase.GetMembership(who);
				if (membership != null)
				{
					break;
				}
			}

			return membership;
		}

		public IUserMembership GetMembership(Guid membershipId)
		{
			var membership = GetCurrentDatabase()?.GetMembership(membershipId);

			if (membership != null)
			{
				return membership;
			}

			// Same fallback order as the name lookup: first archive with a match wins, otherwise
			// null.
			foreach (var archiveDatabase in _archiveDatabases)
			{
				membership = archiveDatabase.GetMembership(membershipId);
				if (membership != null)
				{
					break;
				}
			}

			return membership;
		}

		public bool IsMemberOf(string user, string groupName)
		{
			var current = GetCurrentDatabase();
			if (current == null)
			{
				return false;
			}

			return current.IsMemberOf(user, groupName);
		}

		public IList<ServiceRecord> RefreshMembership(IEnumerable<Ellavan.ADA.AuditDataModel.IChange> changes, string domainName)
		{
			var errors = CreateCurrentDatabase()?.RefreshMembership(changes, domainName);
			// Callers always get a list, never null.
			if (errors == null)
			{
				errors = new List<ServiceRecord>();
			}

			return errors;
		}
	}
}
