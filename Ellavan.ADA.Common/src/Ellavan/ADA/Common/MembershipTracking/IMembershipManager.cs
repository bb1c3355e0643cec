/*
 * Tracks group membership for changes. It checks whether a user belongs to a group, refreshes and
 * fills membership for IChange sets, fetches membership by Guid or by who, and clears stored
 * history.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public interface IMembershipManager : IDisposable
    {
        bool IsMemberOf(string user, string groupName);
        /// <summary>
        /// Returns the ServiceRecord list produced while refreshing membership for the domain.
        /// </summary>
        IList<ServiceRecord> RefreshMembership(IEnumerable<IChange> changes, string domainName);
        void FillChangesMembership(IEnumerable<IChange> changes);
        global::MembershipTracker.Interfaces.Data.IUserMembership GetMembership(Guid membershipId);
        global::MembershipTracker.Interfaces.Data.IUserMembership GetMembership(string who);
        void ClearMembershipHistory();
    }
}
