/*
 * Resolves the Group membership for a SecurityIdentifier.
 */
using System.Security.Principal;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public interface IMembershipProvider
    {
        Group GetMembership(SecurityIdentifier sid);
    }
}
