/*
 * Wraps a legacy membership history tracker opened for one database name and turns identity
 * strings into user objects before querying it. An identity is split at the first separator into
 * domain and name. An identity matching the Success constant, or one that cannot be split, yields
 * null, which is still passed to the tracker. Disposal releases the tracker through the
 * DisposableObject hooks.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.LegacyMembership;
using Ellavan.Common.Services;
using Ellavan.MembershipTracker.Data;
using Ellavan.MembershipTracker.Interfaces.Data;
using Ellavan.MembershipTracker.Legacy;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class LegacyMembershipManager : DisposableObject, ILegacyMembershipManager
    {
        private ILegacyMembershipHistoryTracker _tracker;

        public LegacyMembershipManager(string databaseName)
        {
            // The tracker is owned by this instance and is disposed in ReleaseManagedResources.
            _tracker = LegacyMembershipTrackerCoreFactory.GetLegacyMembershipTracker(databaseName);
        }

        /// <summary>
        /// returns LegacyMembershipObject as described in Membership Tracker Tables
        /// </summary>
        /// <param name="membershipId"> Membmership ID</param>
        public ILegacyUserMembership GetMembership(Guid membershipId)
        {
            return _tracker.GetMembership(membershipId);
        }

        /// <summary>
        /// legacy membership search object
        /// </summary>
        /// <param name="who"> user identity</param>
        public ILegacyUserMembership GetMembership(string who)
        {
            IUser whoObject = GetIUserObject(who);

            return _tracker.GetMembership(whoObject);
        }

        private IUser GetIUserObject(string who)
        {
            var iUserName = string.Empty;
            var iDomain = string.Empty;

            // The true argument makes the comparison ignore case, so any casing of the Success
            // constant skips parsing.
            if (string.Compare(who, LegacyMembershipConstants.Success, true) != 0)
            {
                if (GetIdentityTokens(who, out iUserName, out iDomain))
                {
                    return new User(iUserName, string.Empty, iDomain);
                }
            }

            return null;
        }

        private IGroup GetIGroupObject(string groupid)
        {
            if (string.Compare(groupid, LegacyMembershipConstants.Success, true) != 0)
            {
                string groupName;
                string domain;

                //in case group id is not converted as name\domain add only id with blank domain name
                if (!GetIdentityTokens(groupid, out groupName, out domain))
                {
                    // An id that cannot be split keeps the whole id as name, with the Blank
                    // constant as domain.
                    domain = LegacyMembershipConstants.Blank;
                    groupName = groupid;
                }

                // A group is returned only when both the domain and the id are non-empty;
                // otherwise null.
                if (!(string.IsNullOrEmpty(domain)) && !string.IsNullOrEmpty(groupid))
                {
                    Trace.TraceInformation("@GroupName@:{0}", groupName);
                    Trace.TraceInformation("@DomainName@:{0}", domain);

                    return new Group(groupName, string.Empty, domain);
                }
            }

            return null;
        }

        private bool GetIdentityTokens(string identity, out string name, out string domain)
        {
            int slashIdx;

            //default values
            name = identity;
            // Callers see these defaults, the whole identity as name and an empty domain, whenever
            // false is returned.
            domain = string.Empty;

            try
            {
                string message = $"Getting user name and user domain from identity: [{{{LegacyMembershipConstants.Who}}}]";
                TraceHelper.TraceVerbose(message, identity);

                slashIdx = identity.IndexOf(LegacyMembershipConstants.BackSlash);

                // The separator must sit after the first character and before the last, so both
                // parts are non-empty. Example: in a 9-character identity with the separator at
                // index 4, domain is characters 0 to 3 and name is characters 5 to 8; at index 0
                // or 8, false is returned.
                if ((slashIdx > 0) && (slashIdx != identity.Length - 1))
                {
                    domain = identity.Substring(0, slashIdx);
                    name = identity.Substring(slashIdx + 1);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A null identity makes IndexOf throw; the exception is traced and false is
                // returned with name null and domain empty.
                string message = $"Can't get user name and user domain from identity: [{{{LegacyMembershipConstants.Who}}}]. Error: [{{0}}]";
                Trace.TraceError(message, identity, ex.ToString());
            }

            return false;
        }

        protected override void ReleaseManagedResources()
        {
            if (_tracker != null)
            {
                _tracker.Dispose();
                // Clearing the field makes a second release call do nothing.
                _tracker = null;
            }

            base.ReleaseManagedResources();
        }
    }
}
