/*
 * Resolves a user's sAMAccountName in two ways, through a process-wide singleton. The first
 * overload takes a canonical name, translates it to a distinguished name and binds to that object
 * over LDAP. It reads the attribute, refreshing the entry's cache while the attribute is missing.
 * The second searches the domain's global catalog for a user whose name attribute equals the given
 * text. Both log every exception and report failure as false with an empty output.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class sAMAccountNameResolver : Singleton<sAMAccountNameResolver>
    {
        private Dictionary<string, string> _map = new Dictionary<string, string>();

        /// <summary>
        /// Public and writable: the number of RefreshCache attempts made while the attribute is
        /// missing or empty. The default of 1 allows one refresh; 0 allows none.
        /// </summary>
        public int refreshCacheCount = 1;

        private sAMAccountNameResolver()
        { }

        public bool TryQuerySAMAccountName(string cn, out string samaccountname)
        {
            samaccountname = String.Empty;
            bool success = false;
            try
            {
                // The text before the first slash is the domain, so "example.local/Users/Svc1"
                // gives "example.local". A cn without a slash makes IndexOf return -1, Substring
                // throws, and the catch turns that into a false return.
                string domain = cn.Substring(0, cn.IndexOf("/"));
                string address = TransalateCNToDN(cn, domain);

                address = String.Format("LDAP://{0}/{1}", domain, address);

                using (DirectoryEntry dirEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(address))
                {
                    if (this.TryGetSAMAccountFromDirectory(cn, dirEntry))
                    {
                        // Read only after TryGetSAMAccountFromDirectory has confirmed the
                        // attribute is present and non-empty.
                        samaccountname = dirEntry.Properties["sAMAccountName"].Value.ToString();
                        success = true;
                    }
                    else
                        System.Diagnostics.Trace.TraceWarning("[sAMAccountNameResolver. TryQuerySAMAccountName] Has failure during resolving sAMAccountName, directory doesn't contains property or it's empyty;");
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("[sAMAccountNameResolver] An exception occured during resolvinng sAMAccountName by UPN {0} (exception: {1}).", cn, exc.ToString());
            }
            return success;
        }

        public bool TryQuerySAMAccountName(string domain, string upn, out string samaccountname)
        {
            samaccountname = String.Empty;

            bool success = false;
            try
            {
                using (DirectoryEntry dirEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("GC://" + domain))
                using (DirectorySearcher mySearcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(dirEntry))
                {
                    // The given text is matched against the user's name attribute, escaped so
                    // filter characters in it stay literal.
                    mySearcher.Filter = "(&(objectClass=user)(name=" + EscapeLdapFilterValue(upn) + "))";
                    mySearcher.PropertiesToLoad.Add("sAMAccountName");
                    SearchResult mySearcherSearchResult = mySearcher.FindOne();
                    if (mySearcherSearchResult != null)
                    {
                        if (mySearcherSearchResult.Properties.Contains("sAMAccountName"))
                        {
                            // The first value is returned and counted as success without checking
                            // it for emptiness.
                            samaccountname = mySearcherSearchResult.Properties["sAMAccountName"][0].ToString();
                            success = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("[sAMAccountNameResolver] An exception occured during resolvinng sAMAccountName by UPN {0} (exception: {1}).", upn, exc.ToString());
            }

            return success;
        }

        private bool TryGetSAMAccountFromDirectory(string cn, DirectoryEntry entry)  
        {
            // Loops while the attribute is absent or empty and fewer than refreshCacheCount
            // attempts have been made. A refresh that throws is logged and still counts as an
            // attempt.
            for (int i = 0; (!entry.Properties.Contains("sAMAccountName") || string.IsNullOrEmpty(entry.Properties["sAMAccountName"].Value.ToString())) && (i < this.refreshCacheCount); i++)
            {
                try
                {
                    entry.RefreshCache(new string[] { "sAMAccountName" });
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Trace.TraceError("[sAMAccountNameResolver. TryGetSAMAccountFromDirectory] error during refresh cache, wait for next iteration. User: {0}, exception: {1}.", cn, exc.ToString());
                }
            }
            // Repeats the loop's test, so the result is true only if the attribute is now present
            // and non-empty.
            return entry.Properties.Contains("sAMAccountName") && !string.IsNullOrEmpty(entry.Properties["sAMAccountName"].Value.ToString());
        }

        private string TransalateCNToDN(string cn, string domain)
        {
            // A translator is created and disposed on each call.
            using (CnToDnNameTranslator translator = NameTranslatorFactory.Instance.CreateCnToDnNameTranslator(domain, false))
            {
                return translator.ConvertName(cn); 
            }
        }

        /// <summary>
        /// Escapes LDAP filter special characters as a backslash plus two hex digits, so a
        /// backslash becomes \5c and "*" becomes \2a. Null or empty input is returned unchanged.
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
