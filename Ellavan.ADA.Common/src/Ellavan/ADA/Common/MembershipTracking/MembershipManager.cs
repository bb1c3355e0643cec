/*
 * Wraps one IMembershipHistoryTracker for a single database file and turns "DOMAIN\name" strings
 * into the User and Group objects it expects. The constructor creates the database directory and
 * gets the tracker from MembershipHistoryTrackerFactory. RefreshMembership gathers the distinct
 * initiators of a batch of changes and refreshes them in one call, turning the tracker's errors
 * into ServiceRecords. FillChangesMembership writes each initiator's membership guid back onto its
 * change. Disposal releases the tracker.
 */
using Ellavan.ADA.AuditDataModel;
using MembershipTracker.Data;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Core;
using MembershipTracker.Interfaces.Data;
using Ellavan.ADA.Common.Properties;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Ellavan.ADA.Common.MembershipTracking
{
	public class MembershipManager : DisposableObject, IMembershipManager
	{
		private IMembershipHistoryTracker _membershipHistoryTracker;

		public MembershipManager(string currentDomainName, IDatabase database, AccountInfo accountInfo)
		{
			FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(database.Name));
			_membershipHistoryTracker = MembershipHistoryTrackerFactory.GetMembershipHistoryTracker(currentDomainName, database.Name, accountInfo);
		}

		public bool IsMemberOf(string user, string groupName)
		{
			// An empty user or group name, or one that cannot be turned into an object, gives
			// false without asking the tracker.
			if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(groupName))
			{
				Trace.TraceInformation("IsMemberOf check {0}, {1}", user, groupName);
				var userObj = CreateUser(user);
				var groupObj = CreateGroup(groupName);
				if (userObj != null && groupObj != null)
				{
					return _membershipHistoryTracker.IsMemberOf(userObj, groupObj);
				}
			}
			return false;
		}

		public IList<ServiceRecord> RefreshMembership(IEnumerable<IChange> changes, string domainName)
		{
			var result = new List<ServiceRecord>();

			// A null or empty batch returns an empty list and never reaches the tracker.
			if (changes != null && changes.Count() > 0)
			{
				// UserComparer decides which users count as duplicates, so a user who started
				// several changes is refreshed once.
				var users = new HashSet<IUser>(new UserComparer());

				foreach (var change in changes)
				{
					foreach (var subject in change.ConstructedSubjects)
					{
						// An initiator that fails to convert is logged and skipped; the remaining
						// subjects are still collected.
						try
						{
							var user = CreateUser(subject.Initiator);
							if (user != null && !users.Contains(user))
							{
								users.Add(user);
							}
						}
						catch (Exception ex)
						{
							Trace.TraceError("Cannot refresh membership due to error:{0}", ex.ToString());
						}
					}
				}

				// Called even when every initiator was the system user or unparsable, in which
				// case the set is empty.
				var refRes = _membershipHistoryTracker.RefreshMembership(users);

				var errorConverter = new MembershipRefreshResultConverter(domainName);
				result.AddRange(errorConverter.FormatErrors(refRes));
			}

			return result;
		}

		public void FillChangesMembership(IEnumerable<IChange> changes)
		{
			if (changes == null || changes.Count() == 0)
			{
				return;
			}

			// Unlike RefreshMembership there is no exception handling here, so a failure stops the
			// whole loop.
			foreach (var change in changes)
			{
				foreach (var subject in change.ConstructedSubjects)
				{
					var user = CreateUser(subject.Initiator);
					if (user != null)
					{
						// The membership object is disposed right after its guid is copied. When a
						// change has several subjects, the last one found sets MembershipGuid.
						using (var membership = _membershipHistoryTracker.GetMembership(user))
						{
							if (membership != null)
							{
								change.MembershipGuid = membership.UserMembershipGuid;
							}
							else
							{
								Trace.TraceWarning("Cannot get membership guid for user: {0}", subject.Initiator);
							}
						}
					}
				}
			}
		}

		public void ClearMembershipHistory()
		{
			_membershipHistoryTracker.ClearMembershipHistory();
		}

		public IUserMembership GetMembership(Guid membershipId)
		{
			return _membershipHistoryTracker.GetMembership(membershipId);
		}

		public IUserMembership GetMembership(string who)
		{
			var user = CreateUser(who);
			// CreateUser may return null (system user, or no domain prefix), and that null is
			// passed to the tracker as is.
			return _membershipHistoryTracker.GetMembership(user);
		}

		/// <summary>
		/// Returns null for the system user name (compared ignoring case) or when no domain prefix
		/// can be split off. Example: "CORP\alice" gives User("alice", "", "CORP").
		/// </summary>
		private IUser CreateUser(string user)
		{
			if (string.Compare(user, Properties.Resources.STR_SYSTEM_USER, true) != 0)
			{
				string name = string.Empty;
				string domain = string.Empty;
				if (TryGetUserAndDomainName(user, out name, out domain))
				{
					return new User(name, string.Empty, domain);
				}
			}

			return null;
		}

		/// <summary>
		/// Unlike CreateUser, a name with no domain prefix is kept and given the non-valid-domain
		/// resource as its domain. Example: "Admins" gives Group("Admins", "", that resource
		/// value).
		/// </summary>
		private IGroup CreateGroup(string groupName)
		{
			if (string.Compare(groupName, Properties.Resources.STR_SYSTEM_USER, true) != 0)
			{
				string name = string.Empty;
				string domain = string.Empty;
				if (!TryGetUserAndDomainName(groupName, out name, out domain))
				{
					domain = Properties.Resources.STR_NONVALID_DOMAIN;
					name = groupName;
				}

				if (!string.IsNullOrEmpty(domain) && !string.IsNullOrEmpty(groupName))
				{
					Trace.TraceInformation("Group name:{0}", name);
					Trace.TraceInformation("Group domain:{0}", domain);
					return new Group(name, string.Empty, domain);
				}
			}

			return null;
		}

		/// <summary>
		/// Splits at the first backslash. "CORP\alice" has index 4, giving domain "CORP" and name
		/// "alice"; "A\B\C" gives domain "A" and name "B\C". "\alice" (index 0), "CORP\" (backslash
		/// last) and "alice" (-1) return false, with name set to the whole input and domain empty.
		/// A null input throws inside the try, is logged and returns false.
		/// </summary>
		private bool TryGetUserAndDomainName(string whoStr, out string name, out string domain)
		{
			int index;
			name = whoStr;
			domain = string.Empty;

			try
			{
				TraceHelper.TraceVerbose("whoStr: {0}", whoStr);

				index = whoStr.IndexOf(@"\");
				if (index > 0)
				{
					if (index != whoStr.Length - 1)
					{
						domain = whoStr.Substring(0, index);
						name = whoStr.Substring(index + 1);

						return true;
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("Cannot cast\"{0}\" to user info because of error\"{1}\"", whoStr, ex.ToString());
			}

			return false;
		}

		protected override void ReleaseManagedResources()
		{
			// Setting the field to null after disposing stops a second release from disposing the
			// tracker again.
			if (_membershipHistoryTracker != null)
			{
				_membershipHistoryTracker.Dispose();
				_membershipHistoryTracker = null;
			}
			base.ReleaseManagedResources();
		}
	}
}
