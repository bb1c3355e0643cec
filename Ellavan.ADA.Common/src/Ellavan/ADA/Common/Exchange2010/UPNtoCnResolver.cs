/*
 * Looks up a user's cn from its user principal name by searching the global catalog, in a
 * process-wide singleton. Only successes are cached; misses and errors return false with an empty
 * name and query the directory again next time. Cache keys ignore case under the current culture
 * and do not include the domain, so a UPN maps to one cn whatever domain is passed later.
 */
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class UPNtoCnResolver : Singleton<UPNtoCnResolver>
    {
        private Dictionary<string, string> _map = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
        
        private UPNtoCnResolver()
        { }

        public bool TryQueryCanonicalName(string domainName, string upn, out string canonicalName)
        {
            // Set first so that every false return leaves an empty string.
            canonicalName = String.Empty;

            if (this._map.ContainsKey(upn))
            {
                canonicalName = this._map[upn];
                return true;
            }

            try
            {
                using (DirectoryEntry dirEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("GC://" + domainName))
                using (DirectorySearcher mySearcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(dirEntry))
                {
                    // Matches the given value against the user principal name attribute,
                    // searching the global catalog for the domain.
                    mySearcher.Filter = "(&(objectClass=user)(userPrincipalName=" + EscapeLdapFilterValue(upn) + "))";
                    mySearcher.PropertiesToLoad.Add("cn");
                    SearchResult mySearcherSearchResult = mySearcher.FindOne();
                    if (mySearcherSearchResult != null)
                    {
                        if (mySearcherSearchResult.Properties.Contains("cn"))
                        {
                            // Only the first cn value is used, and an empty one counts as not
                            // found.
                            string cn = mySearcherSearchResult.Properties["cn"][0].ToString();
                            if (!String.IsNullOrEmpty(cn))
                            {
                                this._map.Add(upn, cn);
                                canonicalName = cn;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including a connection error, is logged and ends in the false
                // return below.
                System.Diagnostics.Trace.TraceError("[UPNtoCnResolver] An exception occured during resolvinng DN by UPN {0} (exception: {1}).", upn, exc.ToString());
            }

            return false;
        }

        /// <summary>
        /// Escapes LDAP filter special characters as a backslash plus two hex digits; "a*b(c)"
        /// becomes "a\2ab\28c\29". Null or empty input is returned as is.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': builder.Append(@"\5c"); break;
                    case '*': builder.Append(@"\2a"); break;
                    case '(': builder.Append(@"\28"); break;
                    case ')': builder.Append(@"\29"); break;
                    case '\0': builder.Append(@"\00"); break;
                    default: builder.Append(c); break;
                }
            }
            return builder.ToString();
        }
    }
}
