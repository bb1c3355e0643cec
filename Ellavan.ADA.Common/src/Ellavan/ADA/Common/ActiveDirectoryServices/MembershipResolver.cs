/*
 * Finds a user by sAMAccountName under a domain and returns the SID strings of the groups listed
 * in its memberOf attribute. The account name is escaped before it enters the LDAP filter. Every
 * group DN is then bound separately to read its binary objectSid, which is converted to string
 * form. A user that is not found gives an empty list, and exceptions are not caught here.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text;

using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    public class MembershipResolver : Singleton<MembershipResolver>
    {
        public IList<string> GetGroupsSids(string domainDN, string sAMAccountName)
        {
            List<string> result = new List<string>();

            using (DirectoryEntry rootEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainDN))
            {

                using (DirectorySearcher searcher =  AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(rootEntry))
                {

                    // Matches user-category objects only; if several match, FindOne returns just
                    // the first.
                    searcher.Filter = "(&(objectCategory=user)(sAMAccountName=" + EscapeLdapFilterValue(sAMAccountName) + "))";
                    searcher.PropertiesToLoad.Add("objectSid");
                    SearchResult resEnt = searcher.FindOne();
                    if (resEnt != null)
                    {
                        using (DirectoryEntry resultEntry = resEnt.GetDirectoryEntry())
                        {
                            string memberOf = "memberOf";
                            // Loads memberOf explicitly by name, since the search loaded only
                            // objectSid.
                            resultEntry.RefreshCache(new[] { memberOf });
                            foreach (object groupDn in resultEntry.Properties[memberOf])
                            {
                                // Each memberOf value is a group distinguished name; the group is
                                // bound and its binary objectSid is read.
                                using (DirectoryEntry groupEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + (string)groupDn))
                                {
                                    // Offset 0 reads the SID from the start of the attribute
                                    // bytes; a group with no objectSid passes null to the
                                    // constructor, which throws and ends the whole call.
                                    SecurityIdentifier sid = new SecurityIdentifier((byte[])groupEntry.Properties["objectSid"].Value, 0);
                                    result.Add(sid.ToString());
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the filter metacharacters backslash, asterisk, both parentheses and NUL with a
        /// backslash and two hex digits, so "a*(b)" becomes "a\2a\28b\29" and cannot widen or break
        /// the filter. Null or empty input is returned as it is.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }
    }
}
