/*
 * Reads the Group Policy links of an Active Directory object found by name and turns each link
 * into an EllaVanGroupPolicyObject. GetPolicyList searches from the domain root for the first
 * entry whose name matches, takes its gPLink value and splits it into bracketed links, which
 * AppendPolicyInfo parses into path and options before binding to each policy object to read its
 * GUID, display name and flags. Errors are traced rather than thrown, so callers always get a
 * list, possibly empty or partial.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.Text;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common
{
    public static class GPCommonQueries
    {
        public static IList<EllaVanGroupPolicyObject> GetPolicyList(string domainName, string ouName)
        {
            Trace.TraceInformation(string.Format(CultureInfo.InvariantCulture, "GetPolicyList(ouName={0}, domainName={1})", ouName, domainName));
            var retVal = new List<EllaVanGroupPolicyObject>();
            try
            {
                using (var rootEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(@"LDAP://" + domainName))
                {
                    using (var searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(rootEntry))
                    {
                        searcher.PropertiesToLoad.Add("gPLink");
                        // The name is escaped so characters such as parentheses or asterisks match
                        // literally instead of changing the filter; only the first match found is
                        // used.
                        searcher.Filter = string.Format(CultureInfo.InvariantCulture, "(name={0})", EscapeLdapFilterValue(ouName));
                        var res = searcher.FindOne();
                        // Only the first value of gPLink is read.
                        if ((res != null) && (res.Properties.Contains("gPLink")) && (!string.IsNullOrEmpty(res.Properties["gPLink"][0].ToString())))
                        {
                            Trace.TraceInformation("Get policy info: gPLink=" + res.Properties["gPLink"][0].ToString());
                            // gPLink has the form [path;options][path;options]; splitting on both
                            // brackets and dropping empties yields one path;options string per
                            // link.
                            AppendPolicyInfo(retVal, res.Properties["gPLink"][0].ToString().Split(new[] { ']', '[' }, StringSplitOptions.RemoveEmptyEntries));
                        }
                        else
                        {
                            // These branches only trace which condition failed; the returned list
                            // stays empty.
                            if (res == null)
                            {
                                Trace.TraceError("GetPolicyList: OU={0} was not found", ouName);
                            }
                            else if (!res.Properties.Contains("gPLink"))
                            {
                                Trace.TraceError("GetPolicyList: OU={0}, no policies assigned", ouName);
                            }
                            else if (string.IsNullOrEmpty(res.Properties["gPLink"][0].ToString()))
                            {
                                Trace.TraceError("Unexpected behavior. Error in request result.gPLink=NULL looking for OU=", ouName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any directory error is traced and the list built so far is returned.
                Trace.TraceError("Error occured while getting group policy list for {0}\\{1} failed. Exception is: '{2}'.", domainName, ouName, ex.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Escapes the LDAP filter special characters as a backslash plus two hex digits, e.g.
        /// a(b)* becomes a\28b\29\2a; null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            var sb = new StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses each path;options link, stores the options number as LinkEnabled, and binds to
        /// the policy object to fill in its attributes; a link that fails to parse or bind is
        /// traced and skipped, so the others still get added. Returns the parts of the last link
        /// split, or a two-element array of nulls when there were no links.
        /// </summary>
        private static string[] AppendPolicyInfo(List<EllaVanGroupPolicyObject> policies, string[] links)
        {
            var pairProps = new string[2];
            var props = links;

            EllaVanGroupPolicyObject gpoCur;
            foreach (var strPairProps in props)
            {
                try
                {
                    pairProps = strPairProps.Split(';');
                    // Convert.ToInt32 throws on a missing or non-numeric options part, which skips
                    // this link before it is added.
                    gpoCur = new EllaVanGroupPolicyObject { LinkEnabled = Convert.ToInt32(pairProps[1]) };
                    var tpath = pairProps[0];
                    Trace.TraceInformation("Policy path:  " + tpath);
                    var domain = DistinguishedName.GetDomainFqdnName(tpath);
                    // The tail drops everything up to the closing brace of the policy GUID plus
                    // the one character after it, e.g. cn={G},cn=policies,... gives
                    // cn=policies,...; that tail is appended after the domain and a resource
                    // string.
                    var path = @"LDAP://" + domain + ResourceStrings.GetString(-1403022838) + tpath.Substring(tpath.IndexOf("}") + 2);
                    Trace.TraceInformation("Using path for request: {0}", path);
                    using (var p = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(path))
                    {
                        // Each attribute is optional; a missing one leaves the matching property
                        // at its default.
                        if (p.Properties.Contains("cn"))
                        {
                            gpoCur.PolicyGuid = p.Properties["cn"][0].ToString();
                            Trace.TraceInformation("Add new policy GUID=" + gpoCur.PolicyGuid);
                        }
                        if (p.Properties.Contains("displayName"))
                        {
                            gpoCur.PolicyDisplayName = p.Properties["displayName"][0].ToString();
                            Trace.TraceInformation("Add new policy DisplayName=" + gpoCur.PolicyDisplayName);
                        }
                        if (p.Properties.Contains("flags"))
                        {
                            gpoCur.GpoStatus = Convert.ToInt32(p.Properties["flags"][0].ToString());
                            Trace.TraceInformation("Gpo flags: " + gpoCur.GpoStatus.ToString());
                        }
                    }

                    // The object is added even when none of the attributes were present.
                    policies.Add(gpoCur);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception in AppendPolicyInfo: '{0}'", ex.ToString());
                }
            }
            return pairProps;
        }
    }
}
