/*
 * Builds a picture of the Active Directory around one server and keeps the LDAP connections needed
 * to query it. InitDomainInfo reads the server's domain, forest and local account domain through
 * LSA policy calls, and it resolves the builtin and local domain names. InitDomainMap then uses
 * that info to walk the current forest, forests joined by forest trusts and domains joined by
 * external trusts, and it stores each domain found in a DomainMap keyed by SID. Connections to
 * global catalogs and domain controllers are created lazily, cached per forest or domain name and
 * bound once each; Dispose releases them. Every directory search goes through LdapPageAsyncSearch,
 * which pages results with a cookie and runs each send and receive inside the supplied
 * impersonation runner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.GroupMembers.AdvApi;
using Ellavan.Common.SitLib.GroupMembers.AdUtils;
using Ellavan.Common.SitLib.GroupMembers.Lsa;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.GroupMembers.AdGroup
{
    /// <summary>
    /// Holds per-server lookup state. InitDomainInfo must run before InitDomainMap, because
    /// InitDomainMap reads the info fields without a null check.
    /// </summary>
    public class AdLookup : IDisposable
    {
        /// <summary>
        /// InitDomainInfo resolves this SID to a name on the target server. It is built once for
        /// all instances because the well-known builtin domain SID has no domain part.
        /// </summary>
        private static SecurityIdentifier BuiltinDomainSid = new SecurityIdentifier(WellKnownSidType.BuiltinDomainSid, null);

        /// <summary>
        /// Passed as the per-request timeout to each paged search started here, so it limits each
        /// page request, not the whole enumeration.
        /// </summary>
        public static readonly TimeSpan LdapRequestTimeOut = TimeSpan.FromMinutes(1);

        private readonly ILog logger;

        /// <summary>
        /// Receives a delegate and is expected to run it. Every LDAP send and receive in
        /// LdapPageAsyncSearch is routed through it.
        /// </summary>
        protected Action<Action> impersonationContextRunner;

        public FarmServerDomainInfo FarmServerDomainInfo
        {
            get { return info; }
        }

        /// <summary>
        /// Filled by InitDomainInfo and null until then.
        /// </summary>
        protected FarmServerDomainInfo info;
        protected string serverName;
        public string ServerName { get { return serverName; } }
        /// <summary>
        /// Set only after every LSA and SID lookup in InitDomainInfo has succeeded, so a failed run
        /// is repeated on the next call.
        /// </summary>
        protected bool isDomainInfoInit;
        protected object domainInfoInitLock = new object();

        private bool disposedValue;

        /// <summary>
        /// Global Catalog server connection for forest, forestFqdn is the key
        /// </summary>
        protected readonly Dictionary<string, LdapConnection> gcConnections =
            new Dictionary<string, LdapConnection>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// domain controller connection for domain, domainFqdn is the key
        /// </summary>
        protected readonly Dictionary<string, LdapConnection> domainConnections =
            new Dictionary<string, LdapConnection>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Tracks whether each cached connection has been bound. GetGcConnection and
        /// GetDomainConnection add entries while holding their collection lock, and each BindState
        /// object also serves as the lock for its connection's bind.
        /// </summary>
        private Dictionary<LdapConnection, BindState> bindSync = new Dictionary<LdapConnection, BindState>();

        /// <summary>
        /// A reference type, so one shared instance per connection can act as both the flag and the
        /// lock.
        /// </summary>
        private class BindState
        {
            public bool Bound { get; set; }
        }


        /// <summary>
        /// Filled by InitDomainMap. DomainMap locks internally, so it can be read while other
        /// threads use it.
        /// </summary>
        protected DomainMap domainMap = new DomainMap();
        protected bool isDomainMapInit;
        protected object domainMapInitLock = new object();

        public AdLookup(string serverName, Action<Action> impersonationContextRunner, ILog logger)
        {
            this.serverName = serverName;
            this.impersonationContextRunner = impersonationContextRunner;
            this.logger = logger;
        }

        /// <summary>
        /// The lock and the flag check make concurrent callers wait and then return once the first
        /// caller has finished. The LSA policy is disposed before the two SID lookups, which call
        /// LookupAccountSid on the same server instead.
        /// </summary>
        public void InitDomainInfo()
        {
            lock (domainInfoInitLock)
            {
                if (isDomainInfoInit)
                {
                    return;
                }


                logger.Info("Start initializing farm server domain info " + this.serverName);

                // A fresh object is created on each attempt, so values left by an earlier failed
                // attempt are not kept.
                info = new FarmServerDomainInfo();
                byte[] buf;
                using (LsaPolicy policy = new LsaPolicy(serverName))
                {
                    info.AdDomainFullyQualifiedName = LsaPolicyUtils.GetDomainDnsName(policy);
                    info.AdDomainSid = LsaPolicyUtils.GetPrimaryDomainSid(policy);
                    info.LocalUsersDomainSid = LsaPolicyUtils.GetAccountDomainSid(policy);
                    info.AdForestFullyQualifiedName = LsaPolicyUtils.GetForestDnsName(policy);
                }

                buf = new byte[BuiltinDomainSid.BinaryLength];
                BuiltinDomainSid.GetBinaryForm(buf, 0);
                // The well-known SID is converted to bytes because ResolveSid takes a buffer. The
                // result is "domain\name", or just the name when no domain comes back.
                info.BuiltinDomainName = ResolveSid(serverName, buf);

                buf = new byte[info.LocalUsersDomainSid.BinaryLength];
                info.LocalUsersDomainSid.GetBinaryForm(buf, 0);
                info.LocalUsersDomainName = ResolveSid(serverName, buf);

                isDomainInfoInit = true;

                logger.Info("Farm server (" + this.serverName + ") domain info: " +
                            ("AD domain FQDN " + info.AdDomainFullyQualifiedName + ";") +
                            string.Format(" AD domain SID {0};", info.AdDomainSid) +
                            (" AD forest FQDN " + info.AdForestFullyQualifiedName + ";") +
                            string.Format(" Local domain SID {0};", info.LocalUsersDomainSid));

                logger.Info("End initializing farm server domain info " + this.serverName);
            }
        }

        /// <summary>
        /// Connects by the domain's DNS name, with Negotiate authentication and LDAP v3, and it
        /// does not follow referrals, so searches return only what the contacted server holds. The
        /// connection is not bound here; GetDomainConnection binds it on first use.
        /// </summary>
        protected static LdapConnection CreateDomainConnection(string domainFqdn)
        {
            // We assume that farm server and domain controllers located in same domain
            // so usual DC 389 port should be opened (domain enumeration should't work otherwise)
            LdapConnection result = new LdapConnection(domainFqdn);
            result.AuthType = AuthType.Negotiate;
            result.SessionOptions.ProtocolVersion = 3;
            result.SessionOptions.ReferralChasing = ReferralChasingOptions.None;
            return result;
        }

        private const int GcPort = 3268;
        /// <summary>
        /// Asks the forest for a global catalog and connects to that host on port 3268, the global
        /// catalog LDAP port, which answers for all domains of the forest. Failures in the forest
        /// or catalog lookup propagate as exceptions. The session settings match
        /// CreateDomainConnection.
        /// </summary>
        protected static LdapConnection CreateGcConnection(string forestFqdn)
        {
            string gcHostname;
            using (Forest forest = Forest.GetForest(new DirectoryContext(DirectoryContextType.Forest, forestFqdn)))
            using (GlobalCatalog gc = forest.FindGlobalCatalog())
            {
                gcHostname = gc.Name;
            }

            LdapConnection conn = new LdapConnection(new LdapDirectoryIdentifier(gcHostname, GcPort));
            conn.AuthType = AuthType.Negotiate;
            conn.SessionOptions.ProtocolVersion = 3;
            conn.SessionOptions.ReferralChasing = ReferralChasingOptions.None;
            return conn;
        }

        /// <summary>
        /// Returns the cached, bound global catalog connection for a forest and creates it on the
        /// first request; keys compare without regard to case. The collection lock is held only
        /// while the entry is found or added. The bind happens under the per-connection BindState
        /// lock, so a slow bind for one forest does not block callers for other forests, while
        /// callers for the same forest wait until it is bound. If Bind throws, Bound stays false
        /// and the connection stays cached, so the next caller retries the bind.
        /// </summary>
        public LdapConnection GetGcConnection(string forestFqdn)
        {
            LdapConnection conn;
            BindState state;
            lock (gcConnections)
            {
                if (!gcConnections.TryGetValue(forestFqdn, out conn))
                {
                    conn = CreateGcConnection(forestFqdn);
                    gcConnections.Add(forestFqdn, conn);
                    state = new BindState();
                    // Both getters take the collection lock first and bindSync second.
                    lock (bindSync)
                    {
                        bindSync.Add(conn, state); 
                    }
                }
                else
                {
                    lock (bindSync)
                    {
                        state = bindSync[conn];
                    }
                }
            }

            lock (state)
            {
                if (!state.Bound)
                {
                    conn.Bind();
                    state.Bound = true;
                }
            }
            return conn;
        }

        /// <summary>
        /// Follows the same caching and bind rules as GetGcConnection, but for a domain controller
        /// connection keyed by the given name. InitDomainMap passes forest and domain FQDNs here,
        /// as well as partner names read from trust objects.
        /// </summary>
        public LdapConnection GetDomainConnection(string domainName)
        {
            LdapConnection conn;
            BindState state;
            lock (domainConnections)
            {
                if (!domainConnections.TryGetValue(domainName, out conn))
                {
                    conn = CreateDomainConnection(domainName);
                    domainConnections.Add(domainName, conn);
                    state = new BindState();
                    lock (bindSync)
                    {
                        bindSync.Add(conn, state);
                    }
                }
                else
                {
                    lock (bindSync)
                    {
                        state = bindSync[conn];
                    }
                }
            }

            lock (state)
            {
                if (!state.Bound)
                {
                    conn.Bind();
                    state.Bound = true;
                }
            }

            return conn;
        }

        public DomainMap DomainMapInfo
        {
            get
            {
                return domainMap;
            }
        }

        /// <summary>
        /// Runs once under its lock. If the enumeration throws, the flag stays unset and the map is
        /// left unchanged, because domains are added only after the enumeration returns.
        /// TryAddDomain keeps the first entry for each SID, so a domain found by more than one
        /// search is stored once.
        /// </summary>
        public void InitDomainMap()
        {
            lock (domainMapInitLock)
            {
                if (isDomainMapInit)
                {
                    return;
                }

                // Without an AD domain name there is nothing to enumerate, so the map is marked
                // done and stays empty.
                if (info.AdDomainFullyQualifiedName == null)
                {
                    isDomainMapInit = true;
                    return;
                }

                logger.Info("Start initializing trusted domain map " + serverName);
                foreach (DomainInfo di in EnumerateTrustedDomains(info.AdForestFullyQualifiedName,
                    info.AdDomainFullyQualifiedName,
                    impersonationContextRunner))
                {
                    domainMap.TryAddDomain(di);
                }
                logger.Info("End initializing trusted domain map " + serverName);

                isDomainMapInit = true;
            }
        }

        /// <summary>
        /// The bit of the trustAttributes value that marks a forest trust.
        /// </summary>
        enum TrustAttributes
        {
            ForestTransitive = 0x00000008,
        }
        /// <summary>
        /// Collects domains in four steps. First it reads the current forest through its global
        /// catalog. Next it reads forest-trust partners from trustedDomain objects under the forest
        /// root. Then it reads external-trust partners from trustedDomain objects under the current
        /// domain, through that domain's controller. Finally it reads the domains of each partner.
        /// A failure in the first step is only logged, but it then leaves the forest root or
        /// current domain missing, which throws InvalidOperationException. Failures for single
        /// partners are logged and skipped, so the result can be partial.
        /// </summary>
        private ICollection<DomainInfo> EnumerateTrustedDomains(string currentForestFqdn,
            string currentDomainFqdn,
            Action<Action> impersonationContextRunner)
        {
            List<DomainInfo> allRes = new List<DomainInfo>();
            try
            {
                logger.Info("Start enumerating curent forest (" + currentForestFqdn + ") domains");
                // An empty base DN on a global catalog connection searches the whole forest.
                allRes.AddRange(EnumerateDomains(GetGcConnection(currentForestFqdn),
                    string.Empty,
                    currentForestFqdn,
                    impersonationContextRunner));
                logger.Info("End enumerating curent forest (" + currentForestFqdn + ") domains");

            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Can not enumerate current forest domains: {0}", ex));
            }

            // Both lookups compare the FQDN built from canonicalName, without regard to case,
            // against the names that InitDomainInfo read.
            DomainInfo ForestRoot = allRes.Find(di => StringComparer.OrdinalIgnoreCase.Equals(di.FullyQualifiedDomainName, currentForestFqdn));
            if (ForestRoot == null)
            {
                logger.Fatal("Can not find forest root domain info " +
                             ("(forest " + currentForestFqdn + ", current domain " + currentDomainFqdn + ")"));
                throw new InvalidOperationException();
            }
            DomainInfo currentDomain = allRes.Find(di => StringComparer.OrdinalIgnoreCase.Equals(di.FullyQualifiedDomainName, currentDomainFqdn));
            if (currentDomain == null)
            {
                logger.Fatal("Can not find current domain info " +
                             ("(forest " + currentForestFqdn + ", current domain " + currentDomainFqdn + ")"));
                throw new InvalidOperationException();
            }
            string[] attrNames = new[]
                {TrustPartnerAttribute, TrustTypeAttribute, TrustDirectionAttribute, TrustAttributesAttribute};

            const string ldapFilter = "(objectCategory=trustedDomain)";
            // A subtree search from the forest root DN. It is sent through a domain connection
            // keyed by the forest FQDN, not through the global catalog.
            SearchRequest req = new SearchRequest(ForestRoot.DistinguishedName, ldapFilter, SearchScope.Subtree, attrNames);
            LdapPageAsyncSearch pagedEnum = new LdapPageAsyncSearch(GetDomainConnection(currentForestFqdn),
                req,
                DomainEnumPageSize,
                LdapRequestTimeOut,
                impersonationContextRunner);

            List<string> forestTrustPartners = new List<string>();
            List<string> externalTrustPartners = new List<string>();
            logger.Info("Start enumerating current forest (" + currentForestFqdn + ") trusted domains");
            // Each pass requests one page of at most 1000 entries and waits for it.
            // MoreDataAvailable becomes false when the server returns an empty paging cookie.
            while (pagedEnum.MoreDataAvailable)
            {
                IAsyncResult iar = pagedEnum.BeginSearch(null, null);
                foreach (object response in pagedEnum.EndSearch(iar))
                {
                    IDictionary attrs = AdHelper.GetAttributes(response);
                    IList<string> serializedTrustAttrs = AdHelper.GetPropertyValues<string>(attrs, TrustAttributesAttribute);
                    // Entries with a missing or multi-valued trustAttributes are skipped, and
                    // int.Parse throws on a non-numeric value, which ends the whole enumeration.
                    // Example: "40" is 0x28, which includes 0x8, so its trustPartner is added as a
                    // forest partner.
                    if (serializedTrustAttrs.Count == 1)
                    {
                        // The attribute is tested as a bit mask, so a trust carrying the
                        // forest-transitive flag together with other flags is taken as a forest trust.
                        TrustAttributes trustAttrs = (TrustAttributes)int.Parse(serializedTrustAttrs[0]);
                        if ((trustAttrs & TrustAttributes.ForestTransitive) != 0)
                        {
                            IList<string> partner = AdHelper.GetPropertyValues<string>(attrs, TrustPartnerAttribute);
                            if (partner.Count == 1)
                            {
                                forestTrustPartners.Add(partner[0]);
                            }
                        }
                    }
                }
            }
            logger.Info("End enumerating current forest (" + currentForestFqdn + ") trusted domains");

            // External trust only avaliable to enumerate by communicating domain controller of current domain 
            // So next code search in same domain as before but uses domain connection
            SearchRequest externalTrustSearchReq = new SearchRequest(currentDomain.DistinguishedName, ldapFilter, req.Scope,
                attrNames);
            LdapPageAsyncSearch externalTrustEnum = new LdapPageAsyncSearch(GetDomainConnection(currentDomainFqdn),
                externalTrustSearchReq, DomainEnumPageSize, LdapRequestTimeOut, impersonationContextRunner);
            logger.Info("Start enumerating current domain (" + currentDomainFqdn + ") trusted domains");
            while (externalTrustEnum.MoreDataAvailable)
            {
                IAsyncResult iar = externalTrustEnum.BeginSearch(null, null);
                foreach (object response in externalTrustEnum.EndSearch(iar))
                {
                    IDictionary attrs = AdHelper.GetAttributes(response);
                    IList<string> serializedTrustAttrs =
                        AdHelper.GetPropertyValues<string>(attrs, TrustAttributesAttribute);
                    if (serializedTrustAttrs.Count == 1)
                    {
                        TrustAttributes trustAttrs = (TrustAttributes)int.Parse(serializedTrustAttrs[0]);
                        // Anything without the forest-transitive flag is taken as an external
                        // trust.
                        if ((trustAttrs & TrustAttributes.ForestTransitive) == 0)
                        {
                            IList<string> dir = AdHelper.GetPropertyValues<string>(attrs, TrustDirectionAttribute);
                            if (dir.Count == 1)
                            {
                                int serializedDir = int.Parse(dir[0]);
                                // Only the low bit of trustDirection is tested, so the values 1
                                // and 3 pass and 2 does not.
                                if ((serializedDir & 0x00000001) != 0)
                                {
                                    IList<string> partner = AdHelper.GetPropertyValues<string>(attrs, TrustPartnerAttribute);
                                    if (partner.Count == 1)
                                    {
                                        externalTrustPartners.Add(partner[0]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            logger.Info("End enumerating current domain (" + currentDomainFqdn + ") trusted domains");
            // Each trusted forest is enumerated through its own global catalog, and ForestName is
            // set to the partner name.
            foreach (string forestPartnerFqdn in forestTrustPartners)
            {
                try
                {
                    logger.Info("Start enumerating trusted forest (" + forestPartnerFqdn + ") domains");
                    allRes.AddRange(EnumerateDomains(GetGcConnection(forestPartnerFqdn),
                        string.Empty,
                        forestPartnerFqdn,
                        impersonationContextRunner));
                    logger.Info("End enumerating trusted forest (" + forestPartnerFqdn + ") domains");
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("Can not enumerate trusted forest ({0}) domains: {1}", forestPartnerFqdn, ex));
                }
            }
            foreach (string externalTrustPartner in externalTrustPartners)
            {
                try
                {
                    logger.Info("Start enumerating external trust (" + externalTrustPartner + ") domains");
                    LdapConnection conn = GetDomainConnection(externalTrustPartner);
                    // For an external partner, the base DN is read from the partner's rootDSE, and
                    // ForestName stays null.
                    allRes.AddRange(EnumerateDomains(conn, GetDefaultNamingContext(conn, impersonationContextRunner),
                        null, impersonationContextRunner));
                    logger.Info("End enumerating external trust (" + externalTrustPartner + ") domains");
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("Can not enumerate external trust ({0}) domains: {1}", externalTrustPartner, ex));
                }
            }
            return allRes;
        }

        /// <summary>
        /// Reads defaultNamingContext from the rootDSE, where an empty base DN with base scope
        /// returns that single entry. The value is taken from the first entry. If that entry does
        /// not hold exactly one value, or no entry comes back, the method throws
        /// InvalidOperationException.
        /// </summary>
        private static string GetDefaultNamingContext(LdapConnection conn, Action<Action> impersonationContextRunner)
        {
            string[] attrNames = new[] { DefaultNamingContextAttribute };
            SearchRequest dseRequest = new SearchRequest(string.Empty,
                "(objectClass=*)",
                SearchScope.Base,
                attrNames);
            LdapPageAsyncSearch pagedEnum = new LdapPageAsyncSearch(conn, dseRequest, DomainEnumPageSize, LdapRequestTimeOut, impersonationContextRunner);
            while (pagedEnum.MoreDataAvailable)
            {
                IAsyncResult iar = pagedEnum.BeginSearch(null, null);
                foreach (object response in pagedEnum.EndSearch(iar))
                {
                    IDictionary attrs = AdHelper.GetAttributes(response);
                    IList<string> vals = AdHelper.GetPropertyValues<string>(attrs, DefaultNamingContextAttribute);
                    if (vals.Count == 1)
                    {
                        return vals[0];
                    }
                    throw new InvalidOperationException();
                }
            }
            throw new InvalidOperationException();
        }

        private const string GroupCategory = "group";
        public const string GroupObjectClass = "group";
        public const string ForeignSecurityPrincipal = "foreignSecurityPrincipal";

        private const string NameAttribute = "name";
        public const string ObjectSidAttribute = "objectSid";
        public const string DistinguishedNameAttribute = "distinguishedName";
        private const string CanonicalNameAttribute = "canonicalName";
        private const string MsDsPrincipalNameAttribute = "msDS-PrincipalName";
        public const string DefaultNamingContextAttribute = "defaultNamingContext";
        public const string ObjectCategoryAttribute = "objectCategory";
        public const string ObjectClassAttribute = "objectClass";
        public const string GroupTypeAttribute = "groupType";
        public const string SamAccountNameAttribute = "sAMAccountName";
        private const string TrustPartnerAttribute = "trustPartner";
        private const string TrustTypeAttribute = "trustType";
        private const string TrustDirectionAttribute = "trustDirection";
        private const string TrustAttributesAttribute = "trustAttributes";

        /// <summary>
        /// The page size requested for every search started in this class.
        /// </summary>
        private const int DomainEnumPageSize = 1000;

        /// <summary>
        /// groupType bit flags that combine; for example, 0x80000002 carries both the global and
        /// the security-enabled bits.
        /// </summary>
        public const uint GlobalGroupTypeBit = 0x00000002;
        public const uint DomainLocalGroupTypeBit = 0x00000004;
        public const uint UniversalGroupTypeBit = 0x00000008;
        public const uint SecurityEnabledlGroupTypeBit = 0x80000000;

        /// <summary>
        /// Returns one DomainInfo for each domain object under baseDn that has exactly one
        /// objectSid. Objects without one are dropped even when their other attributes were read.
        /// forestName is copied unchanged into each result, including null.
        /// </summary>
        private static ICollection<DomainInfo> EnumerateDomains(LdapConnection conn, string baseDn, string forestName, Action<Action> impersonationContextRunner)
        {
            List<DomainInfo> allRes = new List<DomainInfo>();

            string[] attrs = new[] { DistinguishedNameAttribute, NameAttribute, ObjectSidAttribute, CanonicalNameAttribute, MsDsPrincipalNameAttribute };
            SearchRequest req = new SearchRequest(baseDn, "(objectCategory=domain)", SearchScope.Subtree, attrs);
            LdapPageAsyncSearch pagedEnum = new LdapPageAsyncSearch(conn, req, DomainEnumPageSize, LdapRequestTimeOut, impersonationContextRunner);

            while (pagedEnum.MoreDataAvailable)
            {
                IAsyncResult iar = pagedEnum.BeginSearch(null, null);
                foreach (object response in pagedEnum.EndSearch(iar))
                {
                    DomainInfo info = new DomainInfo();
                    info.ForestName = forestName;
                    IDictionary respAttrs = AdHelper.GetAttributes(response);
                    IList<string> valCollection = AdHelper.GetPropertyValues<string>(respAttrs, CanonicalNameAttribute);
                    if (valCollection.Count == 1)
                    {
                        // A canonicalName such as "corp.example.com/" becomes "corp.example.com".
                        info.FullyQualifiedDomainName = valCollection[0].TrimEnd('/');
                    }
                    valCollection = AdHelper.GetPropertyValues<string>(respAttrs, DistinguishedNameAttribute);
                    if (valCollection.Count == 1)
                    {
                        info.DistinguishedName = valCollection[0];
                    }
                    IList<byte[]> OutBufferCollection = AdHelper.GetPropertyValues<byte[]>(respAttrs, ObjectSidAttribute);

                    if (OutBufferCollection.Count == 1)
                    {
                        info.Sid = new SecurityIdentifier(OutBufferCollection[0], 0);

                        valCollection = AdHelper.GetPropertyValues<string>(respAttrs, NameAttribute);
                        if (valCollection.Count == 1)
                        {
                            // Stored upper-cased with the invariant culture, so "corp" becomes
                            // "CORP".
                            info.Name = valCollection[0].ToUpperInvariant();
                        }
                        valCollection = AdHelper.GetPropertyValues<string>(respAttrs, MsDsPrincipalNameAttribute);
                        if (valCollection.Count == 1)
                        {
                            // Trailing backslashes are removed, so "CORP\" becomes "CORP".
                            info.PrincipalName = valCollection[0].TrimEnd('\\');
                        }

                        allRes.Add(info);
                    }
                }
            }

            return allRes;
        }

        /// <summary>
        /// Overload that discards the returned SID type.
        /// </summary>
        public static byte[] ResolveName(string serverName, string name)
        {
            SidNameUse snu;
            return ResolveName(serverName, name, out snu);
        }

        /// <summary>
        /// Writes the SID into a buffer of the maximum SID size, 68 bytes, and then trims the
        /// buffer to the real length. A SID with five sub-authorities is 8 + 5 × 4 = 28 bytes. A
        /// failed lookup throws Win32Exception with the native error code. The domain name buffer
        /// is filled but not returned.
        /// </summary>
        public static byte[] ResolveName(string serverName, string name, out SidNameUse snu)
        {
            int sidSize = SecurityIdentifier.MaxBinaryLength;
            byte[] inBuffer = new byte[sidSize];
            uint outDomainNameSize = 1024;
            StringBuilder outDomainName = new StringBuilder((int)outDomainNameSize);

            if (!NativeMethods.LookupAccountName(serverName, name, inBuffer, ref sidSize, outDomainName, ref outDomainNameSize, out snu))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            
            SecurityIdentifier sid = new SecurityIdentifier(inBuffer, 0);
            Array.Resize(ref inBuffer, sid.BinaryLength);

            return inBuffer;
        }

        /// <summary>
        /// These overloads turn a SecurityIdentifier into bytes and delegate to the byte-array
        /// ResolveSid.
        /// </summary>
        public static string ResolveSid(string serverName, SecurityIdentifier sid)
        {
            SidNameUse snu;
            return ResolveSid(serverName, sid, out snu);
        }

        public static string ResolveSid(string serverName, SecurityIdentifier sid, out SidNameUse snu)
        {
            byte[] buffer = new byte[sid.BinaryLength];
            sid.GetBinaryForm(buffer, 0);
            return ResolveSid(serverName, buffer, out snu);
        }

        /// <summary>
        /// Passes the builtin Administrators SID and the RID read from sid to SidUtils, and returns
        /// true when the resulting SID equals sid.
        /// </summary>
        public static bool IsBuiltin(SecurityIdentifier sid)
        {
            return SidUtils.SetRidToSid(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), SidUtils.GetRidFromSid(sid)) == sid;
        } 

        public static string ResolveSid(string serverName, byte[] buffer)
        {
            SidNameUse snu;
            return ResolveSid(serverName, buffer, out snu);
        }

        /// <summary>
        /// Uses 255-character buffers for both the name and the domain. A result that does not fit
        /// makes LookupAccountSid fail, and that failure is thrown as Win32Exception.
        /// </summary>
        public static string ResolveSid(string serverName, byte[] buffer, out SidNameUse snu)
        {
            const uint DefaultStringLength = 255;
            uint name_length = DefaultStringLength;
            StringBuilder name = new StringBuilder((int)name_length);
            uint domain_length = DefaultStringLength;
            StringBuilder domain = new StringBuilder((int)domain_length);

            if (!NativeMethods.LookupAccountSid(serverName, buffer, name, ref name_length, domain, ref domain_length, out snu))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // After a successful call, the lengths hold the number of characters written, so the
            // builders are cut to exactly those. Example: domain "CORP" (4) and name "Admins" (6)
            // give "CORP\Admins", and a zero domain length gives just the name.
            name.Length = (int)name_length;
            domain.Length = (int)domain_length;
            return domain_length != 0 ? domain + "\\" + name : name.ToString();
        }

        /// <summary>
        /// Returns the part after the backslash when the input contains exactly one, so
        /// "CORP\Admins" gives "Admins". Input with no backslash, or with more than one, is
        /// returned unchanged.
        /// </summary>
        public static string ExtractName(string dlln)
        {
            string[] dln = dlln.Split(new char[] { '\\' });
            if (dln.Length == 2)
            {
                return dln[1];
            }
            return dlln;
        }

        /// <summary>
        /// A domain table keyed by SID. Each member locks the dictionary, so the table can be
        /// shared across threads.
        /// </summary>
        public class DomainMap
        {
            private Dictionary<SecurityIdentifier, DomainInfo> map = new Dictionary<SecurityIdentifier, DomainInfo>();

            internal bool TryGetDomainInfoBySid(SecurityIdentifier sid, out DomainInfo di)
            {
                lock (map)
                {
                    return map.TryGetValue(sid, out di);
                }
            }

            /// <summary>
            /// Throws ArgumentException if the SID is already present. TryAddDomain instead returns
            /// false and keeps the existing entry.
            /// </summary>
            internal void AddDomain(DomainInfo di)
            {
                lock (map)
                {
                    map.Add(di.Sid, di);
                }
            }

            internal bool TryAddDomain(DomainInfo di)
            {
                lock (map)
                {
                    if (!map.ContainsKey(di.Sid))
                    {
                        map.Add(di.Sid, di);
                        return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Returns a copy taken under the lock, so callers can iterate it while other threads
            /// add domains.
            /// </summary>
            internal ICollection<DomainInfo> ForestDomains
            {
                get
                {
                    lock (map)
                    {
                        return new List<DomainInfo>(map.Values);
                    }
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// When called with true, disposes and clears every cached domain and global catalog
        /// connection. The flag makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    lock (domainConnections)
                    {
                        foreach (LdapConnection conn in domainConnections.Values)
                        {
                            conn.Dispose();
                        }
                        domainConnections.Clear();
                    }
                    lock (gcConnections)
                    {
                        foreach (LdapConnection conn in gcConnections.Values)
                        {
                            conn.Dispose();
                        }
                        gcConnections.Clear();
                    }
                }
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion
    }

    /// <summary>
    /// Runs one LDAP search page by page with the paged-results control. Callers loop while
    /// MoreDataAvailable is true and pair each BeginSearch with an EndSearch. EndSearch stores the
    /// server's cookie in the control, so the next BeginSearch, which resends the same request,
    /// fetches the following page. The constructor adds the control to the given SearchRequest, so
    /// that request object is modified.
    /// </summary>
    internal class LdapPageAsyncSearch
    {
        private LdapConnection conn;
        private SearchRequest request;
        private PageResultRequestControl prc;
        private Action<Action> impersonationContextRunner;

        public int PageSize { get; set; }
        public TimeSpan RequestTimeout { get; set; }

        /// <summary>
        /// Starts as true, so the first BeginSearch always sends a request. Only EndSearch updates
        /// it.
        /// </summary>
        bool moreDataAvailable = true;

        public LdapPageAsyncSearch(LdapConnection conn, SearchRequest request, int pageSize, TimeSpan requestTimeout, Action<Action> impersonationContextRunner)
        {
            this.conn = conn;
            this.request = request;
            RequestTimeout = requestTimeout;
            this.impersonationContextRunner = impersonationContextRunner;
            this.PageSize = pageSize;
            prc = new PageResultRequestControl();
            request.Controls.Add(prc);

            // A page size of zero or less leaves the control's default page size in place.
            if (pageSize > 0)
            {
                prc.PageSize = pageSize;
            }
        }

        public IAsyncResult BeginSearch(AsyncCallback callback, object state)
        {
            // After the last page, a completed empty result is returned instead of a new request,
            // and EndSearch turns it into an empty collection.
            if (!moreDataAvailable)
            {
                return new EmptyAsyncResult(callback, state);
            }
            IAsyncResult iar = null;
            if (PageSize > 0)
            {
                prc.PageSize = PageSize;
            }
            // iar is read after the runner returns, so the runner must execute the delegate
            // synchronously.
            impersonationContextRunner(() =>
            {
                iar = conn.BeginSendRequest(request, RequestTimeout, PartialResultProcessing.NoPartialResultSupport, callback, state);
            });
            return iar;
        }

        public ICollection EndSearch(IAsyncResult asyncResult)
        {
            EmptyAsyncResult ear = asyncResult as EmptyAsyncResult;
            if (ear != null)
            {
                ear.Close();
                return new object[0];
            }
            SearchResponse response = null;
            impersonationContextRunner(() =>
            {
                response = (SearchResponse)conn.EndSendRequest(asyncResult);
            });

            // Takes the cookie from the first paged-results control in the response. If the
            // response has no such control, the previous cookie stays in place.
            foreach (DirectoryControl control in response.Controls)
            {
                PageResultResponseControl pageControl = control as PageResultResponseControl;
                if (pageControl != null)
                {
                    prc.Cookie = pageControl.Cookie;
                    break;
                }
            }
            // An empty cookie means the last page has been read. Example: a 2500-entry result at
            // page size 1000, with full pages from the server, returns cookies after pages one and
            // two and an empty cookie after page three.
            moreDataAvailable = prc.Cookie.Length != 0;

            return response.Entries;
        }

        /// <summary>
        /// Closes an empty result when one is given, and in every case passes the handle on to
        /// LdapConnection.Abort.
        /// </summary>
        public void Abort(IAsyncResult asyncResult)
        {
            EmptyAsyncResult ear = asyncResult as EmptyAsyncResult;
            if (ear != null)
            {
                ear.Close();
            }
            conn.Abort(asyncResult);
        }

        public bool MoreDataAvailable
        {
            get
            {
                return moreDataAvailable;
            }
        }
    }

}
