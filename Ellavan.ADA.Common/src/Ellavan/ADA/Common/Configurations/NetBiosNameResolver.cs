/*
 * Resolves a host FQDN to a NetBIOS name by reading the netbiosname attribute from the Active
 * Directory configuration partition. Each successful answer is remembered in a cache held by the
 * single instance for its lifetime.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common.Configurations
{
    public class NetBiosNameResolver : Singleton<NetBiosNameResolver>
    {
        NetBiosNameResolver()
        {
        }

            /// <summary>
            /// Holds only successful lookups, keyed by the exact FQDN string. Names differing only
            /// in case are separate keys, and failed lookups are retried on every call.
            /// </summary>
            Dictionary<string, string> _cache = new Dictionary<string, string>();
            
            /// <summary>
            /// Converts FQDN name to Netbios name
            /// </summary>
            /// <param name="fqdn"></param>
            /// <param name="NetBIOSName"></param>
            /// <returns></returns>
            public bool GetNetBIOSName(string fqdn, out string NetBIOSName)
            {
                // On any failure the out value stays equal to the input, so callers get the FQDN
                // back together with false. A null fqdn throws from TryGetValue, which sits before
                // the try block.
                NetBIOSName = fqdn;
                string adRDN = string.Empty;

                string cachedNetBIOSName;
                if (_cache.TryGetValue(fqdn, out cachedNetBIOSName))
                {
                    NetBIOSName = cachedNetBIOSName;
                    return true;
                }
                
                try
                {
                    using (System.DirectoryServices.DirectoryEntry confEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(GlobalConstants.AD_LDAP_FLAG + fqdn + "/rootDSE"))
                    {
                        // Reads the configuration naming context from rootDSE; the search below is
                        // rooted there.
                        adRDN = confEntry.Properties["configurationNamingContext"].Value.ToString();
                    }

                    string LDAP_PATH_FOR_EXCHANGE = GlobalConstants.AD_LDAP_FLAG + fqdn + "/" + adRDN;
                    using (System.DirectoryServices.DirectoryEntry entry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(LDAP_PATH_FOR_EXCHANGE))
                    {
                        using (DirectorySearcher searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(entry))
                        {

                            // Matches objects whose name equals the FQDN; the escaping keeps
                            // characters in the FQDN from changing the filter's structure.
                            searcher.Filter = string.Format("(name={0})", EscapeLdapFilterValue(fqdn));
                            searcher.PropertiesToLoad.Add("cn");
                            searcher.PropertiesToLoad.Add("distinguishedName");
                            searcher.PropertiesToLoad.Add("netbiosname");

                            SearchResultCollection coll = searcher.FindAll();
                            // The first result carrying netbiosname wins, and results without it
                            // are passed over. If none has it, the method returns false and caches
                            // nothing.
                            foreach (SearchResult res in coll)
                            {
                                if (res.Properties.Contains("netbiosname"))
                                {
                                    NetBIOSName = (string)res.Properties["netbiosname"][0];
                                    _cache[fqdn] = NetBIOSName;
                                    return true; //only first result used!
                                }
                            }
                        }//using (DirectorySearcher searcher = ...GetDirectorySearcher(entry))

                    }//using (System.DirectoryServices.DirectoryEntry entry = ...GetDirectoryEntry(LDAP_PATH_FOR_EXCHANGE))
                }
                catch (Exception ex)
                {
                    
                    System.Diagnostics.Trace.TraceError("Exchange NetBIOSName cannot be transcated from FQDN {0}. {1}. StackTrace: {2}", fqdn, ex, ex.StackTrace);
                    // Errors from connecting or searching are logged and reported as false rather
                    // than thrown.
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Replaces the characters that are special in LDAP search filters with a backslash and
            /// two hex digits, so "a*(b)" becomes "a\2a\28b\29"; all other characters pass through
            /// unchanged.
            /// </summary>
            private static string EscapeLdapFilterValue(string value)
            {
                var sb = new StringBuilder();
                foreach (char c in value)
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
    }
}
