/*
 * Exposes SecurityIdentifier values for several well-known SIDs, built from WellKnownSidType with
 * no domain, plus a check against a set of them.
 */
using System.Collections.Generic;
using System.Security.Principal;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    public static class WellKnownSecurityPrincipal
    {
        public static readonly SecurityIdentifier Self
            = new SecurityIdentifier(WellKnownSidType.SelfSid, null);

        public static readonly SecurityIdentifier Everyone
            = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        public static readonly SecurityIdentifier Anonymouos
            = new SecurityIdentifier(WellKnownSidType.AnonymousSid, null);

        public static readonly SecurityIdentifier System 
            = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);

        public static readonly SecurityIdentifier Null
            = new SecurityIdentifier(WellKnownSidType.NullSid, null);

        /// <summary>
        /// Null is not in the set, so the check returns false for it; SecurityIdentifier compares
        /// by value, so any instance with the same SID matches.
        /// </summary>
        static readonly HashSet<SecurityIdentifier> wellKnownSids
            = new HashSet<SecurityIdentifier>() { Self, Everyone, Anonymouos, System };

        public static bool IsWellKnownSecurityPrincipal(SecurityIdentifier sid)
        {
            return wellKnownSids.Contains(sid);
        }
    }
}
