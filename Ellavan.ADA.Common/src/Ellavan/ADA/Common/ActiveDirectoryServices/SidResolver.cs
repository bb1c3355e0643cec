/*
 * Resolves a SID in a named domain either to a cn-based name or to an NT4 name, keeping results in
 * two per-domain caches on the single instance. TryResolveSIDToCanonicalName binds the object by
 * SID over LDAP and reads cn. TryResolveSIDToNT4 first asks Windows to translate the SID and, if
 * that fails, falls back to the cn lookup plus a CN-to-NT4 name translator. TryGetRawData and
 * SetRawData read and write the nested dictionaries under a lock on the outer dictionary.
 */
using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Security.Principal;
using Ellavan.ADA.ActiveDirectory.Services;

using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    public class SidResolver : Singleton<SidResolver>
    {
        #region Private fields

        /// <summary>
        /// Outer key is the domain DNS name and inner key the SID string; the NT4 cache can also
        /// hold an empty string as a recorded failure.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> m_sidsToCanonicalNameRaw;
        private Dictionary<string, Dictionary<string, string>> m_sidsToNT4NameRaw;
        #endregion

        #region Constructors
        private SidResolver()
        {
            m_sidsToCanonicalNameRaw = new Dictionary<string, Dictionary<string, string>>();
            m_sidsToNT4NameRaw = new Dictionary<string, Dictionary<string, string>>();
        }
        #endregion

        #region Public methods

        public bool TryResolveSIDToCanonicalName(string sid, string domain, out string canonicalName)
        {
            canonicalName = string.Empty;
            bool ret = false;
            try
            {
                string domainDN = Singleton<DomainConfiguration>.Instance.GetDomainDNS(domain);

                if (TryGetRawData(m_sidsToCanonicalNameRaw, domainDN, sid, out canonicalName))
                    return true;

                // The <SID=...> form binds the object by its SID directly, with no search.
                string adsPath = string.Format(@"LDAP://{0}/<SID={1}>", domainDN, sid);
                using (DirectoryEntry entry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(adsPath))
                {
                    string cn = "cn";
                    entry.RefreshCache(new string[] { cn });
                    if (entry.Properties.Contains(cn))
                    {
                        foreach (object memberCN in entry.Properties[cn])
                        {
                            if (!String.IsNullOrEmpty(canonicalName))
                                canonicalName += @"\";
                            canonicalName += Convert.ToString(memberCN);
                        }
                        ret = !String.IsNullOrEmpty(canonicalName);
                        if (ret)
                        {
                            System.Diagnostics.Trace.TraceInformation("For sid=" + sid + @" in " + domainDN + " canonicalName=" + canonicalName);
                            SetRawData(m_sidsToCanonicalNameRaw, domainDN, sid, canonicalName);
                        }    
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceWarning("Failed to resolve canonicalName. Exception=" + e);
                ret = false;
            }
            return ret;
        }
        private bool TryGetRawData(Dictionary<string, Dictionary<string, string>> dictionary, string domainDN, string sid, out string data)
        {
            data = string.Empty;
            bool ret = false;
            // Lookup and store each take the lock, but the resolution between them runs unlocked,
            // so two callers may resolve the same SID at once and the later store wins.
            lock (dictionary)
            {
                if (dictionary.ContainsKey(domainDN))
                {
                    Dictionary<string, string> domainData = dictionary[domainDN];
                    if (domainData.ContainsKey(sid))
                    {
                        data = domainData[sid];
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Creates the inner dictionary on the first use of a domain and overwrites any existing
        /// entry for the SID.
        /// </summary>
        private void SetRawData(Dictionary<string, Dictionary<string, string>> dictionary, string domainDN, string sid, string data)
        {
            lock (dictionary)
            {
                Dictionary<string, string> domainData = null;
                if (!dictionary.ContainsKey(domainDN))
                {
                    domainData = new Dictionary<string, string>();
                    dictionary.Add(domainDN, domainData);
                }
                else
                {
                    domainData = dictionary[domainDN];
                }

                if (domainData.ContainsKey(sid))
                {
                    domainData[sid] = data;
                }
                else
                {
                    domainData.Add(sid, data);
                }
            }
        }
        #endregion

        /// <summary>
        /// A cache hit returns true only for a non-empty name, because failures are stored as
        /// empty. Otherwise tries SecurityIdentifier.Translate to NTAccount, then the cn route with
        /// a CN-to-NT4 translator, caches the name from whichever route succeeded and traces it.
        /// </summary>
        public bool TryResolveSIDToNT4(string sid, string domain, out string nt4Name)
        {
            nt4Name = string.Empty;
            string domainDN = string.Empty;
            bool ret = false;
            try
            {
                domainDN = Singleton<DomainConfiguration>.Instance.GetDomainParameters(domain).DNSDomainName;

                if (TryGetRawData(m_sidsToNT4NameRaw, domainDN, sid, out nt4Name))
                    return !string.IsNullOrEmpty(nt4Name);

                if (ret == false)
                {
                    try
                    {
                        // Translate or the SecurityIdentifier constructor throws for an unmapped
                        // or malformed SID; the inner catch turns that into the fallback below.
                        IdentityReference domainAccount = new SecurityIdentifier(sid).Translate(typeof(NTAccount));
                        if (domainAccount != null && !string.IsNullOrEmpty(domainAccount.Value))
                        {
                            // A translated value equal to the input SID string is treated as
                            // unresolved.
                            if (sid != domainAccount.Value)
                            {
                                nt4Name = domainAccount.Value;
                                ret = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Ellavan.Common.Services.TraceHelper.TraceVerbose("Failed to resolve canonicalName. \nDescription string:" + sid + "\nForestName=" + domainDN + "\nException=" + e);
                        ret = false;
                    }
                }

                if (ret == false)
                {
                    string canonicalName;
                    if (TryResolveSIDToCanonicalName(sid, domain, out canonicalName) == false)
                    {
                        System.Diagnostics.Trace.TraceInformation("Failed to resolve NT4 name. SID=" + sid + "\nForestName=" + domainDN + "\nException=");
                        // Returns without caching, so this failure is retried on the next call,
                        // unlike failures caught by the outer handler.
                        return false;

                    }
                    using (var tanslator = NameTranslatorFactory.Instance.CreateCnToNt4NameTranslator(domainDN, false))
                    {
                        nt4Name = tanslator.ConvertName(canonicalName);
                    }
                    ret = true;
                }

                SetRawData(m_sidsToNT4NameRaw, domainDN, sid, nt4Name);


                System.Diagnostics.Trace.TraceInformation("For sid=" + sid + @" in " + domainDN + " NT4Name=" + nt4Name);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceWarning("Failed to resolve canonicalName. Exception=" + e);
                // Records the failure as an empty string, so later calls for this SID return false
                // from the cache without retrying.
                SetRawData(m_sidsToNT4NameRaw, domainDN, sid, string.Empty);
                ret = false;
            }
            return ret;
        }

    }
}
