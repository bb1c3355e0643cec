// Written from its callers (SidUtils, AdLookup, GroupMembersLookup): the advapi32 SID and account
// declarations were lost from this assembly. Standard layouts (winnt.h, winbase.h); here the calls
// fail at run time and the callers' own error path runs.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ellavan.Common.SitLib.GroupMembers
{
    /// <summary>
    /// SID_NAME_USE: the kind of account a SID or name was resolved to.
    /// </summary>
    public enum SidNameUse
    {
        SidTypeUser = 1,
        SidTypeGroup = 2,
        SidTypeWellKnownGroup = 5,
        SidTypeUnknown = 8,
    }
}

namespace Ellavan.Common.SitLib.GroupMembers.AdvApi
{
    internal static class NativeMethods
    {
        [DllImport("advapi32.dll")]
        internal extern static IntPtr GetSidSubAuthorityCount(IntPtr pSid);

        [DllImport("advapi32.dll")]
        internal extern static IntPtr GetSidSubAuthority(IntPtr pSid, int nSubAuthority);
    }
}

namespace Ellavan.Common.SitLib.GroupMembers.AdGroup
{
    // Declared in this namespace, not in AdvApi, because AdLookup imports both AdvApi and Lsa and
    // a NativeMethods in each would make its calls ambiguous.
    internal static class NativeMethods
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal extern static bool LookupAccountName(string systemName, string accountName, byte[] sid, ref int cbSid, StringBuilder referencedDomainName, ref uint cchReferencedDomainName, out SidNameUse use);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal extern static bool LookupAccountSid(string systemName, byte[] sid, StringBuilder name, ref uint cchName, StringBuilder referencedDomainName, ref uint cchReferencedDomainName, out SidNameUse use);
    }
}
