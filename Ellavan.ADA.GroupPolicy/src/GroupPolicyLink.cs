/*
 * Builds GroupPolicyLink objects from link text such as the sample above. GetOULinkedPolicies
 * splits the text at each ']' and passes every piece to the parsing constructor. The constructor
 * reads the GUID between the braces and the Enabled and Enforced flags from the digit after the
 * last ';'. Default equality uses GUID plus Enabled, while the two comparers match on GUID alone
 * or on GUID with a differing status.
 */
using System;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// Represents information about GPOLink in the special format like:
    /// [LDAP://cn={B4B1FC98-2EEA-461C-8F38-78C432AEE83B},cn=policies,cn=system,DC=DCU,DC=COM;2]
    /// </summary>
    public class GroupPolicyLink
    {
        private Guid policyId;
        private bool enabled;
        private int priority;
        private bool enforced;

        /// <summary>
        /// Parsing happens during construction, so an unrecognised string throws ArgumentException
        /// and no object is created.
        /// </summary>
        public GroupPolicyLink( string gpLinkString )
        {
            Parse( gpLinkString );
        }

        public Guid PolicyId
        {
            get { return policyId; }
            set { policyId = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public bool Enforced
        {
            get { return enforced; }
            set { enforced = value; }
        }

        private void Parse( string gpLinkString )
        {
            Regex regex = new Regex("\\[LDAP:\\/\\/cn={");
            if (regex.IsMatch(gpLinkString))
            {
                PolicyId = new Guid(gpLinkString.Substring(gpLinkString.IndexOf("{") + 1, gpLinkString.IndexOf("}") - gpLinkString.IndexOf("{") - 1));
                // Only the one character after the last ';' is read, so '...;2' gives '2'. With no
                // ';' the start index becomes 0, the '[' found there fails TryParse, and both
                // flags stay false.
                string enabledandenforcedstring = gpLinkString.Substring(gpLinkString.LastIndexOf(';') + 1, 1);
                int enabledandenforcedInt;
                if (int.TryParse(enabledandenforcedstring, out enabledandenforcedInt))
                {
                    // Bit 0 set means disabled and bit 1 set means enforced: 0 is enabled, 1 is
                    // disabled, 2 is enabled and enforced, and 3 is disabled and enforced.
                    this.Enabled = (enabledandenforcedInt & 1) == 0;
                    this.Enforced = (enabledandenforcedInt & 2) > 0;
                }
                return;
            }
            throw new ArgumentException("String is not a valid GPLink.", "gpLinkString");
        }

        public override string ToString()
        {
            // The result is pattern-like text, e.g. \[LDAP:\/\/cn={[{guid}}.*;[True], built from
            // the braced GUID and Enabled rather than from the parsed string.
            return string.Format("\\[LDAP:\\/\\/cn={{[{0}}}.*;[{1}]", PolicyId.ToString("B"), Enabled);
        }

       
        public override bool Equals(object obj)
        {
            return Equals(obj as GroupPolicyLink);
        }

        /// <summary>
        /// Enforced and Priority are ignored, and GetHashCode combines the same two fields, so
        /// equal links hash alike.
        /// </summary>
        public virtual bool Equals(GroupPolicyLink gpLink)
        {
            if (gpLink == null)
                return false;

            if (gpLink.Enabled != Enabled)
                return false;

            return gpLink.PolicyId == PolicyId;
        }


        public override int GetHashCode()
        {
            return PolicyId.GetHashCode() ^ Enabled.GetHashCode();
        }
    }

    internal class GroupPolicyLinkComparer : System.Collections.Generic.IEqualityComparer<GroupPolicyLink>
    {
        public bool Equals(GroupPolicyLink gpLink1, GroupPolicyLink gpLink2)
        {
            return gpLink1.PolicyId.Equals(gpLink2.PolicyId);
        }

        public int GetHashCode(GroupPolicyLink gpLink)
        {
            return gpLink.PolicyId.GetHashCode();
        }
    }

    /// <summary>
    /// Returns true only for two links to the same policy whose Enabled or Enforced state differs.
    /// Hashing on PolicyId alone puts such pairs in the same bucket.
    /// </summary>
    internal class GroupPolicyLinkStatusComparer : System.Collections.Generic.IEqualityComparer<GroupPolicyLink>
    {
        public bool Equals(GroupPolicyLink gpLink1, GroupPolicyLink gpLink2)
        {
            if (gpLink1.PolicyId.Equals(gpLink2.PolicyId))
            {
                if (gpLink1.Enabled != gpLink2.Enabled || !(gpLink1.Enforced == gpLink2.Enforced))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public int GetHashCode(GroupPolicyLink gpLink)
        {
            return gpLink.PolicyId.GetHashCode();
        }
    }


    /// <summary>
    /// Manage GPLink values
    /// </summary>
    public class GroupPolicyLinksManager
    {
        const char splitter = ']';

        /// <summary>
        /// Parses the given string with information about GPLinks and returns collection of GroupPolicyLinks objects
        /// </summary>
        public static System.Collections.Generic.IList<GroupPolicyLink> GetOULinkedPolicies(string linksString)
        {
            System.Collections.Generic.List<GroupPolicyLink> links = new System.Collections.Generic.List<GroupPolicyLink>();
            string[] gplinkArray = linksString.Trim().Split(new char[] { splitter }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < gplinkArray.Length; i++)
            {

                try
                {
                    GroupPolicyLink gpLinkItem = new GroupPolicyLink(gplinkArray[i]);
                    // Priority is the 1-based position among all pieces, so a piece that fails to
                    // parse still uses up its number.
                    gpLinkItem.Priority = i + 1;
                    links.Add(gpLinkItem);
                }
                catch (Exception ex)
                {
                    // A bad piece is logged with the exception message and skipped, so the
                    // remaining links are still returned.
                    Trace.TraceError(string.Format("Failed to parse GPLink '{0}'", ex.Message));
                }
            }

            return links;
        }

    }
}
