/*
 * Refreshes stored membership history for the objects named in a batch of AD changes, then writes
 * each object's membership GUID back onto its change record. RefreshMembership opens one tracker
 * for the domain, database name and account. It runs FormatMembership and then SetMembershipGuids
 * on that tracker, and disposes it afterwards. Each change path is reduced to its last
 * backslash-separated segment and paired with a cached NetBIOS domain name. Refresh errors are
 * converted and appended to the caller's error list.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.Configurations;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Core;
using MembershipTracker.Interfaces.Data;
using User = MembershipTracker.Data.User;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class ObjectMembershipTracking
    {
        /// <summary>
        /// The name is resolved on first read and cached; if the resolver leaves it null or empty,
        /// the lookup runs again on the next read.
        /// </summary>
        public string NetBiosDomainName
		{
			get
			{
				if (string.IsNullOrEmpty(_netbiosDomain))
				{
					Singleton<NetBiosNameResolver>.Instance.GetNetBIOSName(_domainName, out _netbiosDomain);
				}
				return _netbiosDomain;
			}
		}

		public ObjectMembershipTracking(string domainName, IDatabase database, AccountInfo accountInfo)
		{
			_domainName = domainName;
			_database = database;
			_accountInfo = accountInfo;
		}

        public void RefreshMembership(ADChanges adchanges, IList<ServiceRecord> errors)
        {
            // A missing or empty change list returns before any tracker is created.
            if (adchanges != null && adchanges.changes != null && adchanges.changes.Count > 0)
            {
                using (var membershipTracker = MembershipHistoryTrackerFactory.GetMembershipHistoryTracker(_domainName, _database.Name, _accountInfo))
				{
					// The GUIDs are read only after the refresh has run on the same tracker.
					FormatMembership(adchanges, errors, membershipTracker);
					SetMembershipGuids(adchanges, membershipTracker);
				}
			}
		}

		private void FormatMembership(ADChanges adchanges, IList<ServiceRecord> errors, IMembershipHistoryTracker membershipTracker)
		{
			if (adchanges?.changes == null)
				return;

			Trace.TraceInformation("Refreshing membership for {0} ADChanges", adchanges.changes.Count);
			// UserComparer matches on domain and user name ignoring case, so paths ending in
			// "user1" and "USER1" collapse to one entry.
			HashSet<IUser> users = new HashSet<IUser>(new UserComparer());

			// Collect users from changes
			foreach (ADChangeElem changeElem in adchanges.changes)
			{
				if (string.IsNullOrEmpty(changeElem.strObjectPath))
				{
					Trace.TraceWarning(string.Format("changeElem.strObjectPath is null"));
					continue;
				}
				Trace.TraceInformation($"Process change record path {changeElem.strObjectPath}");
				// A failure on one path is traced and that path is skipped, so the remaining
				// changes are still collected.
				try
				{
					IUser user = CreateUser(changeElem.strObjectPath);
					if (user != null && !users.Contains(user))
					{
						Trace.TraceInformation(string.Format("Add user to list for refresh: {0}", changeElem.strObjectPath));
						users.Add(user);
					}
				}
				catch (Exception e)
				{
					Trace.TraceError("ObjectMembershipTracking.FormatMembership: " + e);
				}
			}
			MembershipRefreshResultConverter resultConverter = new MembershipRefreshResultConverter(_domainName);
			// All collected users are refreshed in one call, and the converter turns the result
			// into records for the caller's list.
			foreach (ServiceRecord record in resultConverter.FormatErrors(membershipTracker.RefreshMembership(users)))
			{
				errors.Add(record);
			}
		}

		private void SetMembershipGuids(ADChanges adchanges, IMembershipHistoryTracker membershipTracker)
		{
			ADChangeElem memberElem = null;
			IUser memberUser = null;

			if (adchanges == null || adchanges.changes == null)
			{
				return;
			}

			// Every record is visited again and gets a user built the same way as in
			// FormatMembership. This pass has no try/catch, so an exception from CreateUser leaves
			// the method.
			foreach (ADChangeElem changeElem in adchanges.changes)
			{
				memberElem = changeElem;
				if (string.IsNullOrEmpty(memberElem.strObjectPath))
				{
					continue;
				}

				memberUser = CreateUser(memberElem.strObjectPath);
				if (memberUser == null)
				{
					continue;
				}

				// The membership is disposed after its GUID is copied. A null result leaves the
				// record's GUID unchanged and is only traced.
				using (IUserMembership membership = membershipTracker.GetMembership(memberUser))
				{
					if (membership != null)
					{
						memberElem.ObjectMembershipGuid = membership.UserMembershipGuid;
					}
					else
					{
						Trace.TraceWarning("ObjectMembershipTracking::SetMemberGuids Failed to find matching object membership in order to get membership guid for path: {0}", changeElem.strObjectPath);
					}
				}
			}
		}

		private IUser CreateUser(string userPath)
		{
			string[] userPathComponents = userPath.Split('\\');
			string userName = userPathComponents[userPathComponents.Length - 1];
			string userAlternateName = string.Empty;
			return new User(userName, userAlternateName, NetBiosDomainName);
		}

        private string _domainName;
        private IDatabase _database;
        private readonly AccountInfo _accountInfo;
        private string _netbiosDomain;
	}
} 
