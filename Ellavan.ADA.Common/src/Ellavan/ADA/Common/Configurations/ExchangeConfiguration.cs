/*
 * Discovers Exchange servers in a forest by an LDAP search of the Exchange services container in
 * the configuration partition, turning each result into a ServerCatalog.
 * GetExchangeServersInForest runs the search on a domain controller chosen for the domain.
 * BuildServerEntryFromLDAP parses the name, legacyExchangeDN, install path and managedBy
 * attributes with the two helper parsers. The instance methods cache a non-empty result by forest
 * name, hand out copies of it, and add filtering, name projection and a per-object version choice
 * on top. Search and parse failures are logged and yield fewer or no servers rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Management;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services;
using System.Diagnostics;
using System.DirectoryServices.Protocols;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.Common.Configurations;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;


namespace Ellavan.ADA.Common.Configurations
{
    /// <summary>
    ///     Provides information about Exchange servers in forest
    /// </summary>
    public partial class ExchangeConfiguration : Singleton<ExchangeConfiguration>
    {
        /// <summary>
        /// Keyed by forest name ignoring case, so every domain of one forest shares one entry; the
        /// dictionary object is also the lock for reads and writes in GetForestExchangeServers.
        /// </summary>
        private Dictionary<string, List<ServerCatalog>> exchangeServersCache =
            new Dictionary<string, List<ServerCatalog>>(StringComparer.OrdinalIgnoreCase);

        private ExchangeConfiguration()
        {
        }

        public List<string> GetForestExchangeServersNames(string domainName, IExchangeFilter filter)
        {
            // Projects the filtered catalog list to server names, keeping its order.
            return GetForestExchangeServers(domainName, filter).ConvertAll<string>(delegate(ServerCatalog server) { return server.Name; });
        }

        public List<ServerCatalog> GetForestExchangeServers(string domaintName)
        {
            ThrowHelper.ThrowIfNull(domaintName, "domaintName");
            List<ServerCatalog> retval = new List<ServerCatalog>();
            // The forest is resolved before the lock, so a failure to resolve it throws before the
            // cache is touched.
            string forestName = DomainConfiguration.Instance.GetForest(domaintName).Name;

            lock (exchangeServersCache)
            {
                // The LDAP query runs inside the lock, so concurrent callers wait for the first
                // lookup; an empty result is not cached, so the next call queries again.
                if (!exchangeServersCache.ContainsKey(forestName))
                {
                    List<ServerCatalog> servers = GetExchangeServersInForest(domaintName);
                    if (servers.Count == 0)
                        return retval;
                    exchangeServersCache.Add(forestName, servers);
                }
                // Callers get a new list holding the cached elements, so adding or removing items
                // does not change the cache; the ServerCatalog objects themselves are shared.
                retval.AddRange(exchangeServersCache[forestName]);
            }
            return retval;
        }

        public string GetDefaultDomainExchangeVersion(string domain, string objectPath)
        {
            ThrowHelper.ThrowIfNullOrEmpty(domain, "domain");
            ThrowHelper.ThrowIfNullOrEmpty(objectPath, "objectPath");
            string version;
            List<ServerCatalog> list = GetForestExchangeServers(domain);

            if (list.Count > 0)
            {
                version = string.Empty;
                foreach (ServerCatalog catalog in list)
                {
                    // Matching is case-insensitive. With organization "org1", a path holding
                    // "org1/" or "/org1" selects that server's version, and the first matching
                    // server in list order wins.
                    string organization = catalog.Organization.ToLower();
                    if (objectPath.ToLower().Contains(organization + @"/") || objectPath.ToLower().Contains(@"/" + organization))
                    {
                        version = catalog.Version;
                        break;
                    }

                }
                // Only an exact 2003 or 2007 version or a 2010-prefixed version is returned as
                // such; no match, an empty list or any other version falls through to
                // Exchange2010Version.
                if (version == Exchange2003Version) return Exchange2003Version;
                if (version == Exchange2007Version) return Exchange2007Version;
                if (version.StartsWith(Exchange2010Version)) return Exchange2010Version;
            }

            return Exchange2010Version;
        }

        public List<ServerCatalog> GetForestExchangeServers(string domaintName, IFilter<ServerCatalog> filter)
        {
            ThrowHelper.ThrowIfNull(domaintName, "domaintName");
            List<ServerCatalog> retval = GetForestExchangeServers(domaintName);
            // A null filter returns the whole copied list; otherwise only entries for which
            // filter.Filter returns true are kept, in order.
            return (filter != null) ? retval.FindAll(delegate(ServerCatalog obj) { return filter.Filter(obj); })
                : retval;
        }


        #region --- STATIC METHODS FOR ADV RETRIEVAL ---

        public static List<ServerCatalog> GetExchangeServersInForest(string domainName)
        {
            if (string.IsNullOrEmpty(domainName))
                throw new ArgumentException("",
                                            "domainName");
            Trace.TraceInformation("Exchange Server locations for domain:" + domainName);
            List<ServerCatalog> records = new List<ServerCatalog>();
            // The search is sent to this controller on port 389 with Negotiate authentication; a
            // failure in Bind is thrown to the caller.
            string sdForDNHosting = DomainConfiguration.Instance.DomainControllersProvider.GetDomainController(domainName, true);

            LdapConnection dc = AdConnectionFactoryCreator.Instance.DirectoryServiceProtocolConnectionFactory.GetLdapConnection(new LdapDirectoryIdentifier(sdForDNHosting + @":389"), AuthType.Negotiate);
            dc.Bind();

            string[] attrToRetrieve = new string[] { "name", "legacyExchangeDN", "msExchInstallPath", "managedBy" };

            // The filter matches Exchange server objects and leaves out any whose cn begins with
            // SystemMailbox{; the doubled braces are string.Format escapes for one literal brace.
            string searchFilter = string.Format(@"(&(objectClass=msExchExchangeServer)(!(cn=SystemMailbox{{*)))",
                ADChangeSecure.GetRootDSEPropertyStringValue(domainName, MsdsConstants.configurationNamingContext));

            Trace.TraceInformation(@"Search filter is that: " + searchFilter);
            string exchangeSearchRootDomain = ADChangeSecure.GetRootDomainDNameFromProperty(domainName);
            // The search base is the Exchange services container in the configuration partition
            // under the DN from GetRootDomainDNameFromProperty, searched with subtree scope for
            // the four listed attributes.
            string exchangeSearchRoot = @"CN=Microsoft Exchange,CN=Services,CN=Configuration," + exchangeSearchRootDomain + @"";
            Trace.TraceInformation(@"Searching in that tree " + exchangeSearchRoot);
            SearchRequest search = new SearchRequest(searchFilter, exchangeSearchRoot, System.DirectoryServices.Protocols.SearchScope.Subtree, attrToRetrieve);
            SearchResponse response = null;

            try
            {
                // Search failures leave response null and an empty list is returned, which the
                // caller does not cache.
                response = (SearchResponse)dc.SendRequest(search, TimeSpan.FromSeconds(100));
            }
            catch (Exception pqe)
            {
                Trace.TraceError(@"Error retrieving Exchange data: " + pqe.ToString());
            }
            if (response != null && response.Entries.Count > 0)
            {
                // An exception from the forest schema lookup or from building an entry ends the
                // loop; records added before it stay in the list and are returned.
                try
                {
                    Trace.TraceInformation(@"responses stack size is " + response.Entries.Count.ToString());
                    DirectoryEntry t = DomainConfiguration.Instance.GetForest(domainName).Schema.GetDirectoryEntry();
                    foreach (SearchResultEntry entry in response.Entries)
                    {
                        records.Add(BuildServerEntryFromLDAP(entry));
                    }
                    TraceServerCatalogs(records);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(@"Error retrieving Exchange data: \n{0} \n{1}",
                                     ex.Message, ex.StackTrace);
                }
            }
            dc.Dispose();

            Trace.TraceInformation(@"END of exchange server retrieval from domain:" + domainName);
            return records;
        }



        /// <summary>
        /// Builds one ServerCatalog in two passes over the attributes. The first pass sets the
        /// name, organization, raw legacyExchangeDN and version. The second parses managedBy, which
        /// needs the server name from the first pass whatever order the attributes arrive in. Each
        /// attribute's parse error is logged and skipped, leaving that field empty.
        /// </summary>
        private static ServerCatalog BuildServerEntryFromLDAP(SearchResultEntry entry)
        {
            string severName = string.Empty;
            string organizationName = string.Empty;
            string version = string.Empty;
            string domain = string.Empty;
            string netBiosName = string.Empty;
            string systemFlags = string.Empty;

            foreach (DirectoryAttribute currentKey in entry.Attributes.Values)
            {
                if (currentKey != null)
                {
                    try
                    {
                        switch (currentKey.Name)
                        {
                            case "name":
                                severName = LdapValueFormatter.FormatAttribute(currentKey, Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.LDAPPropertyTypes.SimpleString);
                                break;
                            case "legacyExchangeDN":
                                {
                                    // The raw legacyExchangeDN is kept in systemFlags and ends up
                                    // as OriginalVersion. The organization is the same text with
                                    // every "/o=" removed and cut before the first "(", so
                                    // "/o=Org1/ou=Group (X)" gives "Org1/ou=Group".
                                    systemFlags = organizationName = LdapValueFormatter.FormatAttribute(currentKey, Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.LDAPPropertyTypes.SimpleString);

                                    organizationName = organizationName.Replace("/o=", string.Empty).Trim();
                                    int position = organizationName.IndexOf('(');
                                    if (position > -1)
                                        organizationName = organizationName.Remove(position).Trim();
                                    break;
                                }

                            case "msExchInstallPath":
                                version = LdapValueFormatter.FormatAttribute(currentKey, Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.LDAPPropertyTypes.SimpleString);
                                // The cut starts at the word "Version", e.g. "Version 15.0 Build"
                                // yields "Version 15.0", the form the version constants hold.
                                int pos1 = Math.Max(version.IndexOf("Version"), 0);
                                int pos2 = version.IndexOf(@" Build", pos1);
                                // If "Version" is absent, pos1 is 0; if " Build" is absent, the
                                // whole install path is kept unchanged.
                                if (pos2 > pos1)
                                    version = version.Substring(pos1, pos2 - pos1).Trim();
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(@"Retrieveing {0} is failed: {1}", currentKey.Name, ex.ToString());
                    }
                }
            }

            foreach (DirectoryAttribute currentKey in entry.Attributes.Values)
            {
                if (currentKey != null)
                {
                    try
                    {
                        if (currentKey.Name == "managedBy")
                        {
                            string managersString = LdapValueFormatter.FormatAttribute(currentKey, Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.LDAPPropertyTypes.SimpleString);
                            netBiosName = GetNetBiosName(managersString);
                            // If GetAdministratorsForestRoot throws, netBiosName is already set
                            // but domain stays empty.
                            domain = GetAdministratorsForestRoot(managersString, severName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(@"Retrieveing {0} is failed: {1}", currentKey.Name, ex.ToString());
                    }
                }
            }
            ServerCatalog sc = new ServerCatalog(severName, organizationName, version, domain)
            {
                NetBiosName = netBiosName,
                OriginalVersion = systemFlags
            };
            return sc;
        }

        /// <summary>
        /// Takes the first ';'-separated managedBy part that contains cn=msexchaps after
        /// lowercasing, deletes every occurrence of that text and trims, so "CN=MsExchAps srv1"
        /// gives "srv1". If no part matches, the result is an empty string.
        /// </summary>
        private static string GetNetBiosName(string managersString)
        {
            string netBiosName = string.Empty;
            foreach (string manager in managersString.Split(';'))
            {
                string man = manager.ToLower();
                if (man.Contains("cn=msexchaps"))
                {
                    netBiosName = man.Replace("cn=msexchaps", string.Empty).Trim();
                    break;
                }
            }
            return netBiosName;
        }

        /// <summary>
        /// Derives a lowercase dotted name from a server's managedBy text. The first ';'-separated
        /// part containing ",dc=" has each ",dc=" turned into a dot, then the first
        /// serverName.Length + 1 characters are dropped. With server "abc" and part
        /// "abc,dc=corp,dc=com", the dotted text is "abc.corp.com" and the result is "corp.com".
        /// </summary>
        private static string GetAdministratorsForestRoot(string managersString, string serverName)
        {
            string dn, temp;
            string domain = string.Empty;
            dn = string.Empty;

            foreach (string manager in managersString.Split(';'))
            {
                dn = manager.ToString().ToLower();
                // Replacing ",dc=" with a dot joins the domain labels into a dotted name.
                if (dn.Contains(",dc="))
                {
                    dn = dn.Replace(",dc=", ".").Trim();
                    break;
                }
            }

            // When no part contains ",dc=", dn is the last part, lowercased; an empty value or one
            // without a dot throws.
            if (string.IsNullOrEmpty(dn) || !dn.Contains("."))
                throw new Exception(String.Format(Properties.Resources.STR_EXCHANGE_ERR_NCAN_IP_TCP, serverName));

            temp = string.Empty;

            // A dotted value no longer than the server name is logged and rejected with the same
            // exception.
            if (dn.Length > serverName.Length)
                temp = dn.Remove(0, serverName.Length + 1);
            else
            {
                Trace.TraceWarning(@"Sanity issue, server name and invalid manager entry:" + serverName + @"," + dn +
                                   Environment.NewLine + @"For data block " + domain);
                throw new Exception(String.Format(Properties.Resources.STR_EXCHANGE_ERR_NCAN_IP_TCP, serverName));
            }
            return temp.ToLower();
        }

        public static void TraceServerCatalogs(List<ServerCatalog> serverCatalogs)
        {
            // Writes one information line per catalog; a null list throws ArgumentNullException.
            if (serverCatalogs == null) throw new ArgumentNullException("serverCatalogs");

            foreach (ServerCatalog current in serverCatalogs)
            {
                string message = @"Name: " + current.Name + @", Version: " + current.Version + @", Organization: " +
                                 current.Organization + @" Domain: " + current.Domain + @" NetBios: " + current.NetBiosName;
                Trace.TraceInformation(message);
            }
        }

        #endregion
    }
}
