/*
 * Fetches legacy user membership by membership Guid or by who string; it is disposable.
 */
using System;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public interface ILegacyMembershipManager : IDisposable
    {
        MembershipTracker.Legacy.ILegacyUserMembership GetMembership(Guid membershipId);
        MembershipTracker.Legacy.ILegacyUserMembership GetMembership(string who);
    }
}
