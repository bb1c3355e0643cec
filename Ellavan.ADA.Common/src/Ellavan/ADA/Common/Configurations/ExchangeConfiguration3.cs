/*
 * Caches the Exchange server records found in each domain's Active Directory configuration
 * partition and hands out copies of them filtered by version. The public lookups call
 * InitializeIfNeeded, which uses the stored error list to decide whether FindAndGetServers must
 * search again. FindAndGetServers reads each server's name, version, site and TCP network address,
 * files a ServerCatalog under the domain parsed from that address, and records problems for each
 * domain. Two dictionaries hold this shared state: server records keyed by lower-cased domain, and
 * error messages keyed by a name converted from the root domain DN. GetExchListErrors exposes
 * those messages after a lookup has run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ellavan.ADA.Common.IO.Serialization;
using System.DirectoryServices;
using Ellavan.ADA.Common.ADChange.Security;
using System.Diagnostics;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.BackgroundRoutine;
using Ellavan.ADA.Common.ADChange.Probe;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Properties;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.ADA.Common.Support;
using Ellavan.ADA.Common.ADChange.ADSearch;

namespace Ellavan.ADA.Common.Configurations
{
    public class ExchangeConfiguration3 : Singleton<ExchangeConfiguration3>
    {
        /// <summary>
        /// The outer key is a lower-cased domain, either taken from a server's network address or
        /// the queried domain added empty. The inner key is "serverName@serverDomain", so a later
        /// scan overwrites a server's record but never removes a record that no longer turns up.
        /// </summary>
        private Dictionary<string, Dictionary<string, ServerCatalog>> _lists;
        /// <summary>
        /// Keyed by the lower-cased name produced from the root domain DN, not by the queried
        /// domain string. An entry exists once a scan has started for that domain, even if it stays
        /// empty, and InitializeIfNeeded reads its presence and contents to decide whether to scan
        /// again.
        /// </summary>
        private Dictionary<string, List<string>> _listsErrors;

        private ExchangeConfiguration3()
        {
            System.Diagnostics.Trace.TraceInformation("Class initialization...");
            _lists = new Dictionary<string, Dictionary<string, ServerCatalog>>();
            _listsErrors = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Returns clones of cached servers whose version starts with the 2010 RTM or the 2013
        /// prefix. The domain is lower-cased first, so lookups ignore case. Unless the scan throws,
        /// InitializeIfNeeded leaves a _lists entry for that key, so the indexer below does not
        /// fail when no server was found; scan exceptions propagate to the caller.
        /// </summary>
        public List<ServerCatalog> GetServers2010ByDomain(string domain)
        {
            string domainLC = domain.ToLower();
            InitializeIfNeeded(domainLC);

            List<ServerCatalog> list = new List<ServerCatalog>();
            foreach (ServerCatalog sc in _lists[domainLC].Values)
            {
                string ver = sc.Version;
                if (ver.StartsWith(ExchangeInfo.EXCHANGEVERSION_2010RTM) || ver.StartsWith(ExchangeInfo.EXCHANGEVERSION_2013))
                {
                    // FullClone is used so the cached instances themselves are not placed in the
                    // returned list.
                    list.Add(sc.FullClone());
                }
            }

            System.Diagnostics.Trace.TraceInformation(domainLC + ": Overall count: " + _lists[domainLC].Values.Count + "; count for 2010 versions: " + list.Count);
            return list;
        }

        public List<ServerCatalog> GetServers2010SP1OrLaterByDomain(string domain)
        {
            string domainLC = domain.ToLower();
            InitializeIfNeeded(domainLC);

            List<ServerCatalog> list = new List<ServerCatalog>();
            foreach (ServerCatalog sc in _lists[domainLC].Values)
            {
                string ver = sc.Version;
                // && binds before ||, so a version qualifies when it starts with the 2010 RTM
                // prefix and is not equal to the SP1 constant, or when it starts with the 2013
                // prefix. The SP1 test is exact string equality, not a prefix test.
                if (ver.StartsWith(ExchangeInfo.EXCHANGEVERSION_2010RTM) && ver != ExchangeInfo.EXCHANGEVERSION_2010SP1 || ver.StartsWith(ExchangeInfo.EXCHANGEVERSION_2013))
                {
                    list.Add(sc.FullClone());
                }
            }

            System.Diagnostics.Trace.TraceInformation(domainLC + ": Overall count: " + _lists[domainLC].Values.Count + "; count for 2010 SP1+ versions: " + list.Count);
            return list;
        }

        /// <summary>
        /// Runs a scan for the domain unless an earlier scan left an error list whose every entry
        /// contains the not-installed text. A domain never scanned, or one whose last scan recorded
        /// any other error, is searched again; a domain scanned without errors, or found to have no
        /// Exchange servers, is not. Afterwards _lists[domain] is created empty if the scan added
        /// nothing under that key.
        /// </summary>
        private void InitializeIfNeeded(string domain)
        {
            domain = domain.ToLower();
            // The error dictionary is keyed by this converted root-domain name, so two domain
            // strings that resolve to the same root share one error entry and one scan decision.
            string domainCN = AD_Audit_Functions.ConvertDN2CN(ADChangeSecure.GetRootDomainDNameFromProperty(domain), false).ToLower();
            Trace.TraceInformation(@"Domain Netbios Name: " +  domainCN);
            bool errorsFound = false;
            if (this._listsErrors.ContainsKey(domainCN))
            {
                foreach (var err in this._listsErrors[domainCN])
                {
                    // One entry lacking the not-installed text is enough to force a rescan, and
                    // the loop stops at the first such entry.
                    if (!err.Contains(Properties.Resources.STR_EXCHANGE_PROBLEM_NOT_INSTALLED))
                    {
                        errorsFound = true;
                        break;
                    }
                }
            }
            else
            {
                Trace.TraceInformation("No error information is available for domain");
            }

            System.Diagnostics.Trace.TraceInformation(domain + "\tContains \t" + domainCN + "\t=\t" + errorsFound);

            if (!this._listsErrors.ContainsKey(domainCN) || errorsFound)
            {
                try
                {
                    System.Diagnostics.Trace.TraceInformation("Trying collect Exchange information...");
                    FindAndGetServers(domain);
                }
                catch 
                {
                    Trace.TraceWarning("Cannot collect exchange information");
                    // Rethrowing sends a failed scan to the public caller, and the empty _lists
                    // entry below is then not created.
                    throw;
                }
            }
            else
            {
                System.Diagnostics.Trace.TraceInformation("No recollecting for this domain");
            }

            // Servers are filed under the domain parsed from their network address, which may
            // differ from the queried string. This step keeps the public methods' indexer from
            // failing when nothing was filed under the queried key.
            if (!_lists.ContainsKey(domain))
            {
                System.Diagnostics.Trace.TraceInformation("Not in domains, adding...");
                _lists[domain] = new Dictionary<string, ServerCatalog>();
            }
            System.Diagnostics.Trace.TraceInformation("Success, result count for domain is " + _lists[domain].Count);


            if(_listsErrors.ContainsKey(domainCN))
            {
                System.Diagnostics.Trace.TraceInformation("Error lists count is: " + _listsErrors[domainCN].Count);
            }
        }

        /// <summary>
        /// Searches the configuration partition for server objects, builds a ServerCatalog for each
        /// result and records failures in a fresh error list for the domain. A failure on one
        /// server is caught inside the loop, so the remaining results are still read. A failure in
        /// connecting or searching is caught once and ends the scan. When no result is read, a
        /// not-installed message is added, and InitializeIfNeeded treats that message as no reason
        /// to scan again.
        /// </summary>
        private void FindAndGetServers(string domain)
        {
            domain = domain.ToLower();
            Trace.TraceInformation("Starting searching for exchange servers in [{0}] domain", domain);

            string configNC = ADChangeSecure.GetRootDSEPropertyStringValue(domain, GlobalConstants.AD_NC_CONFIGURATION);
            Trace.TraceInformation("Configuration NC is: " + configNC);
            
            string domainCN = AD_Audit_Functions.ConvertDN2CN(ADChangeSecure.GetRootDomainDNameFromProperty(domain), false).ToLower();
            Trace.TraceInformation(@"Domain Netbios Name: " + domainCN);
            // Replacing the list drops errors from any earlier scan, so only this scan's outcome
            // drives the next rescan decision. It must be set before the try because both catch
            // blocks write into it.
            _listsErrors[domainCN] = new List<string>();

            Trace.TraceInformation("Connecting to DN...");
            // The path is the LDAP prefix, then the domain, then a resource string, then the
            // configuration naming context read above.
            string configNCAdPath = GlobalConstants.AD_LDAP_FLAG + domain + ResourceStrings.GetString(-1403053144);
            configNCAdPath = configNCAdPath + configNC;
            Trace.TraceInformation("searchDN==" + configNCAdPath);

            bool canFindServer = false;

            System.DirectoryServices.SearchResultCollection results = null;
            try
            {
                var entry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(configNCAdPath);
                var domainName = ADChangeSecure.GetRootDomainDNameFromProperty(domain);
                // The search filter places the root domain DN between two resource strings.
                var filter = ResourceStrings.GetString(-1403054779) + domainName + ResourceStrings.GetString(-1403054828);
                Trace.TraceInformation("dcADPath==" + filter);
                
                results = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(entry, filter).FindAll();
                Trace.TraceInformation("results.Count==" + results.Count);

                var omitContainer = new ListContainersLoader(domain, null).ExchangeFqdnServerOmitContainer();

                // errorsLog is never reset inside the loop, so the text logged for a failing
                // server also holds the details of every server read before it.
                string errorsLog = "";

                foreach (System.DirectoryServices.SearchResult sr in results)
                {
                    // Set on the first result, before any parsing, so a domain whose servers all
                    // fail still counts as having servers and gets no not-installed message.
                    canFindServer = true;

                    try
                    {
                        string serverName = sr.GetDirectoryEntry().Properties["cn"][0].ToString();
                        errorsLog += (@"Server name: " + serverName + "\r\n");

                        // Drops the word "Version " and, below, everything from the first '('. For
                        // example "Version 8.3 (Build 83.6)" becomes "8.3 (Build 83.6)" and then
                        // "8.3".
                        string serverVersion =
                            sr.GetDirectoryEntry()
                                .Properties["serialNumber"][0].ToString()
                                .Replace(@"Version ", string.Empty)
                                .Trim();

                        int spIndex = serverVersion.IndexOf('(');
                        if (spIndex > -1)
                        {
                            serverVersion = serverVersion.Remove(spIndex).Trim();
                        }

                        errorsLog += (@"Version: " + serverVersion + "\r\n");

                        string error;
                        string serverDomain = GetExchServerDomain(sr, serverName, out error).ToLower();
                        errorsLog += (@"Server domain: " + serverDomain + "\r\n");

                        // A non-empty error is turned into an exception so the inner catch records
                        // it after the header message; that server is not cached.
                        if (error.Length > 0)
                        {
                            Trace.TraceInformation("ERROR: Cannot obtain Exchange information for version " + serverVersion + Environment.NewLine + error);
                            throw new Exception(error);
                        }
                        // An empty domain with no error skips the server silently.
                        // GetExchServerDomain returns that when the address is exactly one
                        // character longer than the server name.
                        if (serverDomain.Length == 0)
                        {
                            continue;
                        }
                        string serverDN = sr.GetDirectoryEntry().Properties["msExchServerSite"][0].ToString();
                        // Takes the text from three characters past the first identifier match up
                        // to the next separator. If the identifier is absent, IndexOf gives -1 and
                        // the start becomes 2. If no separator follows the start, the whole
                        // attribute value is kept.
                        int dnIndex = serverDN.IndexOf(GlobalConstants.AD_RDN_IDENTIFIER) + 3;
                        var commaIndex = serverDN.IndexOf(GlobalConstants.AD_RDN_SEPARATOR, dnIndex);
                        if (commaIndex > dnIndex)
                        {
                            serverDN = serverDN.Substring(dnIndex, commaIndex - dnIndex).Trim();
                        }

                        errorsLog += (@"Server DN: " + serverDN + "\r\n");


                        // Servers whose cn is in the omit container loaded before the loop are
                        // still parsed, and their errors still recorded, but they are not cached.
                        if (!omitContainer.Contains(serverName))
                        {
                            if (!_lists.ContainsKey(serverDomain))
                            {
                                _lists[serverDomain] = new Dictionary<string, ServerCatalog>();
                            }
                            // Because the key combines name and domain, the same name in two
                            // domains gives two entries, while a repeat within one domain replaces
                            // the earlier record.
                            _lists[serverDomain][serverName + "@" + serverDomain] =
                                new ServerCatalog(serverName, serverVersion, serverDN, serverDomain);

                            Trace.TraceInformation("\t• added\t" + serverName + "\t" + serverVersion + "\t" + serverDN +
                                                   "\t" + serverDomain);
                        }
                        else
                        {
                            Trace.TraceInformation("\t- skipped\t" + serverName + "\t" + serverVersion + "\t" +
                                                   serverDN + "\t" + serverDomain);
                        }

                        errorsLog += Environment.NewLine;
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.TraceError("ERROR BLOCK! - " + errorsLog);
                        System.Diagnostics.Trace.TraceError(Properties.Resources.STR_EXCHANGE_ERR_LIST + "\r\nSearch parameters: "
                                                            + configNCAdPath + Environment.NewLine + e);

                        var msg = e.Message;
                        // The header resource message is added once per scan, ahead of the first
                        // per-server message; each failure then adds its own message.
                        if (!_listsErrors[domainCN].Contains(Properties.Resources.STR_EXCHANGE_ERR_LIST))
                        {
                            _listsErrors[domainCN].Add(Properties.Resources.STR_EXCHANGE_ERR_LIST);
                        }

                        _listsErrors[domainCN].Add(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection and search failures land here. The scan ends and one combined message
                // is recorded, which makes the next InitializeIfNeeded call scan again unless that
                // text contains the not-installed text.
                System.Diagnostics.Trace.TraceInformation(Properties.Resources.STR_EXCHANGE_ERR_LIST + "\r\n" +"Search parameters: " + configNCAdPath + Environment.NewLine + ex);
                string msg = Properties.Resources.STR_EXCHANGE_ERR_LIST + Environment.NewLine + ex.Message;
                _listsErrors[domainCN].Add(msg);
            }

            // Also reached when the outer catch fired before any result was read, so that case
            // records both messages.
            if (canFindServer == false)
            {
                _listsErrors[domainCN].Add("No exchange servers found in domain [" + domainCN + "]. " +
                                           Properties.Resources.STR_EXCHANGE_PROBLEM_NOT_INSTALLED);
            }
        }

   

        /// <summary>
        /// Takes the first networkAddress value containing "ncacn_ip_tcp:", strips that prefix,
        /// then removes serverName.Length + 1 characters from the front. For example
        /// "ncacn_ip_tcp:ex1.ad.lan" with serverName "ex1" gives "ex1.ad.lan" and then "ad.lan". It
        /// sets error and returns an empty string when the address is empty, has no dot, or is not
        /// longer than the server name.
        /// </summary>
        private static string GetExchServerDomain(SearchResult adsSR, string serverName, out string error)
        {
            string serverDomain;
            string foundInformation = string.Empty;

            serverDomain = string.Empty;
            error = string.Empty;
            var names = adsSR.GetDirectoryEntry().Properties["networkAddress"];

            if (names is PropertyValueCollection)
            {
                // Every value overwrites serverDomain, so when none carries the TCP prefix the
                // last value is the one tested below.
                foreach (var item in names)
                {
                    serverDomain = item.ToString().ToLower();
                    foundInformation = foundInformation + item.ToString() + ResourceStrings.GetString(-1403013790);
                    if (serverDomain.Contains("ncacn_ip_tcp:"))
                    {
                        serverDomain = serverDomain.Replace("ncacn_ip_tcp:", string.Empty).Trim();
                        break;
                    }
                }
            }
            else
            {
                Trace.TraceWarning("WARNING: Not an instance of PropertyValueCollection: " + names.GetType().ToString());
            }

                // A candidate with no dot counts as unusable, the same as an empty one.
                if (serverDomain.Length == 0 || serverDomain.IndexOf('.') == -1)
                {
                    Trace.TraceWarning("WARNING: Cannot get ip via TCP on [" + serverName + "]! Possibly disconnected server!" + Environment.NewLine + "Found information:" + foundInformation);
                    error = String.Format(Properties.Resources.STR_EXCHANGE_ERR_NCAN_IP_TCP, serverName);
                    return string.Empty;
                }

                var serverDomainMid = string.Empty;
                // The length must exceed the name for the Remove below to stay in range. A value
                // exactly one character longer yields an empty domain with no error.
                if (serverDomain.Length > serverName.Length)
                {
                    serverDomainMid = serverDomain.Remove(0, serverName.Length + 1);
                }
                else
                {
                    Trace.TraceWarning("WARNING: Cannot get ip via TCP on [" + serverName + "] (part 2)! Possibly disconnected server! " + serverDomain +
                                       Environment.NewLine +
                                       "Found information:" + foundInformation);
                    error = String.Format(Properties.Resources.STR_EXCHANGE_ERR_NCAN_IP_TCP, serverName);
                    return string.Empty;
                }

                serverDomain = serverDomainMid;
            
            return serverDomain.ToLower();
        }


        /// <summary>
        /// Returns the stored error list for the domain's converted root name, or a new empty list
        /// when no scan has run for it. This method never triggers a scan. The stored list itself
        /// is returned, not a copy, so changes made by the caller alter the errors that
        /// InitializeIfNeeded reads.
        /// </summary>
        public List<string> GetExchListErrors(string domain)
        {
            System.Diagnostics.Trace.TraceInformation("getting errors for list");
            var domainLC = domain.ToLower();
            var domainCN = AD_Audit_Functions.ConvertDN2CN(ADChangeSecure.GetRootDomainDNameFromProperty(domainLC), false).ToLower();

            List<string> result;
            System.Diagnostics.Trace.TraceInformation(@"Domain Netbios Name: " + domainCN);


            System.Diagnostics.Trace.TraceInformation(domainLC + "\tContains error list for domain\t" + domainCN + ResourceStrings.GetString(-1403016586));

            if (_listsErrors.ContainsKey(domainCN))
            {
                result = _listsErrors[domainCN];
            }
            else
            {
                System.Diagnostics.Trace.TraceInformation("No error list for domain [" + domainCN + "], creating empty");
                result = new List<string>();
            }

            System.Diagnostics.Trace.TraceInformation("Error list has:\t" + result.Count);
            return result;
        }
    }
}
