// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): the tracker's record of one inactive user.
using System;
using System.Collections;

namespace Ellavan.IUT.Library
{
    public static class ADInactUserTracker
    {
        public struct SUserInfo
        {
            /// <summary>The user's domain; the reports are sorted by it.</summary>
            public string domainName;
            public string sAMAccountName;
            public bool Enabled;
            /// <summary>What the tracker did to a disabled user; a disabled user without it is left out of the report.</summary>
            public string userOutReportInfo;
        }

        /// <summary>The report's columns, the same in the HTML table and the CSV file.</summary>
        internal static readonly string[] Columns = { "Domain", "Account", "Enabled", "Action" };

        internal static string[] Cells(SUserInfo user)
        {
            return new[] { user.domainName, user.sAMAccountName, user.Enabled.ToString(), user.userOutReportInfo };
        }
    }

    /// <summary>Orders users by domain, then by account name, ignoring case.</summary>
    public class SortComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var a = (ADInactUserTracker.SUserInfo)x;
            var b = (ADInactUserTracker.SUserInfo)y;
            int byDomain = string.Compare(a.domainName, b.domainName, StringComparison.OrdinalIgnoreCase);
            return byDomain != 0 ? byDomain : string.Compare(a.sAMAccountName, b.sAMAccountName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
