/*
 * Extension helpers for SIDs that collect the distinct SIDs of an ACL, copy a SID through its
 * string form, read its last sub-authority and test whether it is an account domain SID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

internal static class SidExtensions
{
    /// <summary>
    /// Returns the distinct SIDs of all entries in the ACL.
    /// </summary>
    internal static IEnumerable<SecurityIdentifier> ToDistinctSids(this RawAcl acl)
    {
        // SecurityIdentifier compares by value, so a SID that appears in several entries is
        // returned once. The result follows set order, not ACL order.
        HashSet<SecurityIdentifier> sids = new HashSet<SecurityIdentifier>();
        AceEnumerator enumerator = acl.GetEnumerator();
        while (enumerator.MoveNext())
        {
            SecurityIdentifier sid = ((KnownAce)enumerator.Current).SecurityIdentifier;
            if (!sids.Contains(sid))
            {
                sids.Add(sid);
            }
        }
        return sids;
    }

    internal static SecurityIdentifier CloneSid(this SecurityIdentifier sid)
    {
        return new SecurityIdentifier(sid.Value);
    }

    /// <summary>
    /// Returns the last sub-authority of the SID.
    /// </summary>
    internal static long GetRid(this SecurityIdentifier sid)
    {
        // Takes the text after the last hyphen; for example, S-1-5-21-1-2-3-500 gives 500.
        return Convert.ToInt64(sid.Value.Split(new char[] { '-' }).Last());
    }

    internal static bool IsAccountDomainSid(this SecurityIdentifier sid)
    {
        // True only when the SID equals its own account domain SID. AccountDomainSid is null for
        // SIDs outside an account domain, which gives false.
        return sid.AccountDomainSid == sid;
    }
}
