/*
 * Finds the members of a Windows group from a partly filled PrincipalInfo. It first fills in the
 * principal's SID, logon name, DN and group type, then starts paged member searches that suit that
 * type. GroupMembersLookup holds the server name, logger, impersonation runner and one AdLookup,
 * and CreateSearchImpl turns each MemberSearchRequest into a SearchImpl that SearchImplAdapter
 * exposes to LookupBase. SearchImpl.BeginInit runs Search inside the impersonation runner. Search
 * returns null when there is nothing to enumerate, or an IAsyncObject that joins one or two member
 * streams. Server-local groups are read through NetApi-based searches; domain-local, global and
 * universal groups are read over LDAP from a domain connection or a global catalog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using System.DirectoryServices.Protocols;
using Ellavan.Common.SitLib.AsyncUtil.Paging;
using System.Security.Cryptography.X509Certificates;
using Ellavan.Common.SitLib.GroupMembers.MPR;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.GroupMembers.AdUtils;
using System.Security.AccessControl;
using System.Globalization;
using Ellavan.Common.SitLib.GroupMembers.AdvApi;
using Ellavan.Common.SitLib.GroupMembers.LocalGroup;
using Ellavan.Common.SitLib.GroupMembers.NetApi;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Common.SitLib.GroupMembers.AdGroup;
using Ellavan.Common.SitLib.GroupMembers.AD;

namespace Ellavan.Common.SitLib.GroupMembers
{
    /// <summary>
    /// Lookup entry point: it keeps the settings that every SearchImpl copies at creation, and owns
    /// the AdLookup that those searches share.
    /// </summary>
    public class GroupMembersLookup : LookupBase<MemberSearchRequest, MemberSearchResult>, IDisposable
    {

        /// <summary>
        /// Passed on to every SearchImpl; all progress and failure messages of a search go through
        /// it.
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// Wraps an action so that it runs in the caller's chosen security context; Search and each
        /// paged member search are handed this runner.
        /// </summary>
        protected Action<Action> impersonationContextRunner;

        /// <summary>
        /// Target computer for name and SID resolution and for local group enumeration; a null
        /// value is passed through to AdLookup and the searches unchanged.
        /// </summary>
        protected string serverName;

        /// <summary>
        /// Shared by every SearchImpl created from this lookup, so domain information initialised
        /// by one search is held in this single object; disposed with the lookup.
        /// </summary>
        protected AdLookup lookupInstance;

        /// <summary>
        /// Convenience constructor that targets no named server: it chains with a null server name,
        /// so AdLookup and all resolution calls receive null as the target.
        /// </summary>
        public GroupMembersLookup(Action<Action> impersonationContextRunner, ILog logger)
            : this(null, impersonationContextRunner, logger)
        {
            this.logger = logger;
            lookupInstance = new AdLookup(serverName, impersonationContextRunner, logger);
        }

        /// <summary>
        /// Stores the settings and creates the AdLookup that all later searches will reuse.
        /// </summary>
        public GroupMembersLookup(string serverName, Action<Action> impersonationContextRunner, ILog logger)
        {
            this.serverName = serverName;
            this.logger = logger;
            this.impersonationContextRunner = impersonationContextRunner;
            lookupInstance = new AdLookup(serverName, impersonationContextRunner, logger);
        }

        /// <summary>
        /// When true, a failure to map or find the group by SID is rethrown as a
        /// PartialResultException carrying the principal resolved so far and an empty member list;
        /// when false the original exception is rethrown. Read once per SearchImpl at construction,
        /// so later changes do not affect searches already created.
        /// </summary>
        public bool ThrowPartialResult { get; set; }

        /// <summary>
        /// Builds a fresh SearchImpl for each request from its principal, attribute list and page
        /// size, snapshotting this lookup's server, AdLookup, runner and ThrowPartialResult.
        /// </summary>
        public override ISearchImpl<MemberSearchRequest, MemberSearchResult> CreateSearchImpl(MemberSearchRequest t)
        {
            return new SearchImplAdapter(new SearchImpl(t.Principal, t.AdditionalAttributes, t.PageSize, this));
        }

        /// <summary>
        /// Adapts the PrincipalInfo-based SearchImpl to the request/result shape LookupBase
        /// expects, adding the resolved principal and a continuation mark to each page.
        /// </summary>
        protected class SearchImplAdapter : ISearchImpl<MemberSearchRequest, MemberSearchResult>
        {

            private SearchImpl si;

            public SearchImplAdapter(SearchImpl si)
            {
                this.si = si;
            }

            public void Abort(IAsyncResult iar)
            {
                si.Abort(iar);
            }

            public IAsyncResult BeginSearch(AsyncCallback callback, object asyncState)
            {
                return si.BeginSearch(callback, asyncState);
            }

            public bool Completed
            {
                get { return si.Completed; }
            }

            /// <summary>
            /// The page is collected first, then Completed is checked, so the mark is dropped only
            /// when this page was the last. A null mark in the result therefore means there are no
            /// more pages; otherwise the caller's serializedMark is returned for resuming.
            /// </summary>
            public MemberSearchResult EndSearch(IAsyncResult iar, byte[] serializedMark)
            {
                ICollection<PrincipalInfo> list = si.EndSearch(iar);
                return new MemberSearchResult(si.AugmentedPrincipal, list, Completed ? null : serializedMark);
            }

            /// <summary>
            /// Page size comes from the request itself rather than from the wrapped search.
            /// </summary>
            public int GetPageSize(MemberSearchRequest tr)
            {
                return tr.PageSize;
            }

            public void SetPageSize(int pageSize)
            {
                si.PageSize = pageSize;
            }
        }

        /// <summary>
        /// Per-request search state: the principal being completed (pi), the requested attributes,
        /// and the shared AdLookup and runner. Search fills in pi and returns the member stream
        /// that the base class pages through.
        /// </summary>
        protected class SearchImpl : SearchImplBase<PrincipalInfo>
        {

            /// <summary>
            /// Working copy of the input principal; Search fills in SID, name, DN, group type and
            /// attributes on it, and sometimes replaces it with a freshly converted object.
            /// </summary>
            private PrincipalInfo pi;

            /// <summary>
            /// Second clone of the input taken before Search changes anything, so the request's own
            /// PrincipalInfo is never touched.
            /// </summary>
            private PrincipalInfo piOrig;

            /// <summary>
            /// Copied from the request so that changes to the caller's collection after
            /// construction do not alter this search.
            /// </summary>
            private ICollection<AttributeRequestInfo> aiList;

            private Action<Action> impersonationContextRunner;

            private AdLookup lookupInstance;

            public bool ThrowPartialResult { get; }

            /// <summary>
            /// Set by BeginInit and invoked through BeginInvoke; EndInit needs the same delegate
            /// instance, so BeginInit must run before EndInit.
            /// </summary>
            protected Action Init;           

            /// <summary>
            /// Clones the input twice and copies the attribute list so that this search works only
            /// on its own data; everything else is taken from the owning lookup at this moment.
            /// </summary>
            public SearchImpl(PrincipalInfo pi, ICollection<AttributeRequestInfo> ai, int pageSize, GroupMembersLookup instance)
                : base(pageSize)
            {
                this.pi = (PrincipalInfo)pi.Clone();
                this.piOrig = (PrincipalInfo)pi.Clone();
                this.aiList = new List<AttributeRequestInfo>(ai);
                this.targetName = instance.serverName;
                this.lookupInstance = instance.lookupInstance;
                this.ThrowPartialResult = instance.ThrowPartialResult;
                this.impersonationContextRunner = instance.impersonationContextRunner;
                this.logger = instance.logger;
            }

            /// <summary>
            /// Returns a clone of pi rather than the field, so callers see the principal as Search
            /// completed it but cannot change the search's state.
            /// </summary>
            public PrincipalInfo AugmentedPrincipal
            {
                get
                {
                    return (PrincipalInfo)pi.Clone();
                }
            }

            /// <summary>
            /// Domain info is initialised and Search runs inside the impersonation runner on the
            /// BeginInvoke worker. The result is stored in prom, and isInit is set only if Search
            /// did not throw. An exception from the lambda surfaces in EndInit through EndInvoke.
            /// </summary>
            protected override IAsyncResult BeginInit(AsyncCallback callback, object state)
            {
                Init = () =>
                {
                    logger.Info(string.Format("Asynchronous operation ({0}) started", InstanceId));

                    impersonationContextRunner(() =>
                    {
                        lookupInstance.InitDomainInfo();
                        prom = Search();
                    });

                    isInit = true;
                };

                return Init.BeginInvoke(callback, state);
            }

            /// <summary>
            /// Rethrows any exception raised inside Init; otherwise returns prom, which is null
            /// when Search decided there are no members to enumerate (a non-group, an unfound group
            /// or a well-known SID).
            /// </summary>
            protected override IAsyncObject<PrincipalInfo> EndInit(IAsyncResult iar)
            {
                Init.EndInvoke(iar);
                return prom;
            }

            /// <summary>
            /// Nothing is cancelled here; a running Init continues to completion.
            /// </summary>
            protected override void AbortInit(IAsyncResult iar)
            {
            }

            /// <summary>
            /// Treats unknown flags as "could be a group": it returns false only when a flag is
            /// known and rules the principal out. For example IsSecurityPrincipal=false gives
            /// false, IsGroup=null gives true, and IsGroup=true with IsGroupSecurityEnabled=false
            /// gives false.
            /// </summary>
            private static bool CheckGroup(PrincipalInfo pi)
            {
                if (pi.IsSecurityPrincipal.HasValue && !pi.IsSecurityPrincipal.Value)
                {
                    return false;
                }
                if (pi.IsGroup.HasValue)
                {
                    if (!pi.IsGroup.Value)
                    {
                        return false;
                    }
                    if (pi.IsGroupSecurityEnabled.HasValue)
                    {
                        if (!pi.IsGroupSecurityEnabled.Value)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Each member produced by the paged search is logged at debug level with the server
            /// name.
            /// </summary>
            protected override void OnResult(PrincipalInfo ti)
            {
                TraceDebugPrincipalInfo(logger, targetName, ti);
            }

            /// <summary>
            /// Completes pi step by step: resolve a missing SID or name, find the SID from a DN if
            /// needed, work out the group type from the SID or the directory, then choose the
            /// member search for that type. Returns null for principals that are not groups or
            /// cannot be found, and throws for inconsistent input or unmapped domains.
            /// </summary>
            protected IAsyncObject<PrincipalInfo> Search()
            {
                List<string> aiSync = new List<string>();
                // Set when any requested attribute is not replicated to the global catalog. For
                // example, one attribute with IsGcReplicated false forces domain connections
                // instead of a GC connection wherever this flag is checked.
                bool gcNotSupportedFlag = false;
                foreach (var attrItem in this.aiList)
                {
                    aiSync.Add(attrItem.Name);
                    if (!attrItem.IsGcReplicated)
                        gcNotSupportedFlag = true;
                }

                TraceDebugPrincipalInfo(logger, targetName, pi);

                // Filled in by the name/SID resolution calls that use an out parameter; it stays
                // SidTypeUnknown if none of them runs, and the ServerLocal branch then resolves it
                // separately.
                SidNameUse snu = SidNameUse.SidTypeUnknown;

                // A principal already known not to be a security-enabled group only has its SID or
                // name filled in. If no attributes were requested it ends here; with attributes it
                // continues, so that the later directory lookups can fill them in.
                if (!CheckGroup(pi))
                {
                    #region Resolve input SID to username / resolve input username to SID

                    // With neither SID nor name there is nothing to resolve, so the principal is
                    // reported as a non-group as it stands.
                    if (pi.BinarySid == null && pi.LogonName == null)
                    {
                        return GetNonGroupResult(pi);
                    }
                    else if (pi.BinarySid == null)
                    {
                        logger.Info("Start resolving name (" + pi.LogonName + ") at '" + targetName + "'");
                        pi.BinarySid = AdLookup.ResolveName(targetName, pi.LogonName, out snu);
                        pi.IsSecurityPrincipal = true;
                        logger.Info("End resolving name (" + pi.LogonName + ") at '" + targetName + "'");
                    }
                    else if (pi.LogonName == null)
                    {
                        SecurityIdentifier sid = new SecurityIdentifier(pi.BinarySid, 0);
                        logger.Info(string.Format("Start resolving SID ({0}) at '{1}'", sid, targetName));
                        pi.LogonName = AdLookup.ResolveSid(targetName, pi.BinarySid, out snu);
                        logger.Info(string.Format("Start resolving SID ({0}) at '{1}'", sid, targetName));
                    }

                    #endregion

                    // No attributes requested, so nothing more is needed for a non-group.
                    if (aiSync.Count == 0)
                    {
                        return GetNonGroupResult(pi);
                    }
                }

                // Domain group types cannot be searched without a DN, so an input that states such
                // a type but carries no DN is rejected with the group type as the exception
                // message.
                switch (pi.GroupType)
                {
                    case GroupType.Global:
                    case GroupType.DomainLocal:
                    case GroupType.Universal:
                        {
                            if (pi.DistinguishedName == null)
                            {
                                logger.Fatal(string.Format("Invalid input: AD group ({0}) w/o DN", pi.GroupType));
                                throw new ArgumentOutOfRangeException("DistinguishedName", pi.DistinguishedName, pi.GroupType.ToString());
                            }
                        }
                        break;
                }

                // Without a SID, the DN takes priority as a source: the object is read from the
                // directory by DN; otherwise the logon name is resolved at the target server.
                if (pi.BinarySid == null)
                {
                    if (pi.DistinguishedName != null)
                    {
                        logger.Info("Start searching domain info by DN (" + pi.DistinguishedName + ")");
                        lookupInstance.InitDomainMap();
                        DomainInfo di;
                        // Picks the forest domain whose DN is the longest suffix of the
                        // principal's DN; if none matches, the principal is reported as not found
                        // and null is returned.
                        if (TryFindDomainByDn(pi.DistinguishedName, lookupInstance.DomainMapInfo.ForestDomains, out di))
                        {
                            logger.Info("End searching domain info by DN (" + pi.DistinguishedName + ")");

                            LdapConnection conn = null;
                            // The global catalog is used only when the domain belongs to a known
                            // forest and every requested attribute is GC-replicated; otherwise the
                            // domain's own controller is queried.
                            if (di.ForestName != null && !gcNotSupportedFlag)
                                conn = lookupInstance.GetGcConnection(di.ForestName);
                            else
                                conn = lookupInstance.GetDomainConnection(di.FullyQualifiedDomainName);

                            logger.Info("Start searching principal info by DN (" + pi.DistinguishedName + ")");
                            IDictionary pc;
                            if (TrySearchByDn(conn, pi.DistinguishedName, aiSync, out pc))
                            {
                                logger.Info("End searching principal info by DN (" + pi.DistinguishedName + ")");

                                // Only the SID, security, group and name fields are copied from
                                // the directory object; the input DN is kept, and every requested
                                // attribute becomes a key, set to null if the object lacks it.
                                PrincipalInfo pi2 = ConvertPropertyCollection(pc, null, pi.DistinguishedName);
                                pi.BinarySid = pi2.BinarySid;
                                pi.IsSecurityPrincipal = pi2.IsSecurityPrincipal;

                                pi.IsGroup = pi2.IsGroup;
                                pi.GroupType = pi2.GroupType;
                                pi.IsGroupSecurityEnabled = pi2.IsGroupSecurityEnabled;

                                pi.LogonName = pi2.LogonName;
                                InsertAdditionalAttributes(pi.AdditionalAttributes, pc, aiSync, aiSync);

                                // The directory object turned out not to be a security-enabled
                                // group, so enumeration stops here.
                                if (!CheckGroup(pi))
                                {
                                    return GetNonGroupResult(pi);
                                }
                            }
                            else
                            {
                                return GetNotFoundResult(pi, "Can not find AD group by DN (" + pi.DistinguishedName + "). Exiting");
                            }
                        }
                        else
                        {
                            return GetNotFoundResult(pi, "Can not find AD domain by DN (" + pi.DistinguishedName + "). Exiting");
                        }
                    }
                    else if (pi.LogonName != null)
                    {
                        logger.Info("Start resolving " + pi.LogonName + " to SID at '" + targetName + "'");
                        pi.BinarySid = AdLookup.ResolveName(targetName, pi.LogonName, out snu);
                        pi.IsSecurityPrincipal = true;
                        logger.Info("End resolving " + pi.LogonName + " to SID at '" + targetName + "'");
                    }
                }

                // If pi.BinarySid is still null at this point (no SID, DN or name resolved it),
                // this constructor throws.
                SecurityIdentifier sidObj = new SecurityIdentifier(pi.BinarySid, 0);
                // The RID is handed to the member searches together with the group, for the
                // ServerLocal, DomainLocal, Global and Universal paths.
                int rid = SidUtils.GetRidFromSid(pi.BinarySid);

                #region Determine group type

                // The group type is worked out only when the input did not state it: from the
                // SID's shape, from the farm server's role, or from a directory lookup by SID.
                if (pi.GroupType == GroupType.Unknown)
                {
                    // SIDs with no account domain part are BUILTIN or other well-known SIDs.
                    if (sidObj.AccountDomainSid == null)
                    {
                        if (AdLookup.IsBuiltin(sidObj))
                        {
                            logger.Info("BUILTIN SID detected");
                            pi.IsGroupSecurityEnabled = true;
                            // A BUILTIN group on a domain controller is treated as a domain-local
                            // group of the controller's domain; on a member server it is a local
                            // group of that server.
                            if (lookupInstance.FarmServerDomainInfo.DomainController)
                            {
                                pi.GroupType = GroupType.DomainLocal;
                            }
                            else
                            {
                                pi.GroupType = GroupType.ServerLocal;
                            }
                        }
                        else
                        {
                            // For any other well-known SID only the name is resolved, the
                            // requested attributes already on pi are kept, and null is returned,
                            // so no members are enumerated.
                            logger.Info("Start resolving wellknown SID (" + sidObj.Value + ") at '" + targetName + "'");
                            pi.LogonName = AdLookup.ResolveSid(targetName, pi.BinarySid);
                            logger.Info("End resolving wellknown SID (" + sidObj.Value + ") at '" + targetName + "'");

                            InsertAdditionalAttributes(pi.AdditionalAttributes, pi.AdditionalAttributes, aiSync, aiSync);
                            return null;
                        }
                    }
                    else
                    {
                        // A SID in the server's local account domain is a local group, unless the
                        // farm server is a domain controller; there the SID goes through the
                        // directory path.
                        if (sidObj.AccountDomainSid == lookupInstance.FarmServerDomainInfo.LocalUsersDomainSid && !lookupInstance.FarmServerDomainInfo.DomainController)
                        {
                            pi.IsGroupSecurityEnabled = true;
                            pi.GroupType = GroupType.ServerLocal;
                        }
                        else
                        {
                            lookupInstance.InitDomainMap();
                            DomainInfo di;
                            LdapConnection conn;

                            // An unknown domain SID is raised as IdentityNotMappedException and
                            // caught at once. That way the same wrap-or-rethrow choice on
                            // ThrowPartialResult applies here as to search failures; the bare
                            // throw keeps the original exception.
                            if (!lookupInstance.DomainMapInfo.TryGetDomainInfoBySid(sidObj.AccountDomainSid, out di))
                            {
                                logger.Fatal("Can not find group domain by SID (" + sidObj.AccountDomainSid.Value + ")");
                                try
                                {
                                    throw new IdentityNotMappedException(sidObj.Value);
                                }
                                catch (Exception ex)
                                {
                                    if (ThrowPartialResult)
                                    {
                                        throw new PartialResultException(new MemberSearchResult(pi, new PrincipalInfo[0], null), ex);
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }
                            logger.Info("Group domain " + di.FullyQualifiedDomainName);

                            conn = null;
                            if (di.ForestName != null && !gcNotSupportedFlag)
                            {
                                conn = lookupInstance.GetGcConnection(di.ForestName);
                            }
                            else
                            {
                                conn = lookupInstance.GetDomainConnection(di.FullyQualifiedDomainName);
                            }

                            logger.Info("Start searching AD by SID (" + sidObj.Value + ")");
                            try
                            {
                                // pi is replaced by the object converted from the directory, so
                                // DN, group type and flags now come from AD. Attributes requested
                                // but missing become null keys.
                                pi = SearchBySid(conn, di.DistinguishedName, pi.BinarySid, aiSync, aiSync);
                            }
                            catch (Exception ex)
                            {
                                if (ThrowPartialResult)
                                {
                                    throw new PartialResultException(new MemberSearchResult(pi, new PrincipalInfo[0], null), ex);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            logger.Info("End searching AD by SID (" + sidObj.Value + ")");

                            // The directory object is not a security-enabled group, so there are
                            // no members to enumerate.
                            if (!CheckGroup(pi))
                            {
                                return GetNonGroupResult(pi);
                            }
                        }
                    }
                }

                logger.Info(string.Format("Detected group type: {0}", pi.GroupType));

                #region ServerLocal

                // Local groups need both SID and name: the SID yields the RID and the name is
                // handed, stripped by ExtractName, to the local membership search.
                if (pi.GroupType == GroupType.ServerLocal)
                {
                    if (pi.BinarySid == null && pi.LogonName == null)
                    {
                        logger.Fatal("Local group w/o SID or name");
                        throw new ArgumentException(null, "pi");
                    }

                    if (pi.BinarySid == null)
                    {
                        logger.Info("Start resolving name (" + pi.LogonName + ") at '" + targetName + "'");
                        pi.BinarySid = AdLookup.ResolveName(targetName, pi.LogonName, out snu);
                        pi.IsSecurityPrincipal = true;
                        logger.Info("End resolving name (" + pi.LogonName + ") at '" + targetName + "'");
                    }

                    if (pi.LogonName == null)
                    {
                        logger.Info(string.Format("Start resolving SID ({0}) at '{1}'", sidObj, targetName));
                        pi.LogonName = AdLookup.ResolveSid(targetName, pi.BinarySid, out snu);
                        logger.Info(string.Format("Start resolving SID ({0}) at '{1}'", sidObj, targetName));
                    }
                    else if (snu == SidNameUse.SidTypeUnknown)
                    {
                        AdLookup.ResolveSid(targetName, pi.BinarySid, out snu);
                    }

                    logger.Info(string.Format("Resolved principal type: {0}", snu));
                    // A local user has no members; any other account type is handled as a group.
                    if (snu == SidNameUse.SidTypeUser)
                    {
                        pi.IsGroup = false;

                        return GetNonGroupResult(pi);
                    }
                    else
                    {
                        pi.IsGroup = true;

                        // Local groups carry no directory attributes, so every requested attribute
                        // is set to null.
                        InsertEmptyAttributes(pi.AdditionalAttributes, aiSync);
                        return SearchServerLocal(pi.BinarySid, pi.LogonName, aiSync);
                    }
                }

                #endregion

                #region DomainLocal

                else if (pi.GroupType == GroupType.DomainLocal)
                {
                    lookupInstance.InitDomainMap();
                    DomainInfo di;
                    // Without a DN the group's domain is found from its SID and the object is read
                    // by SID to obtain a DN. BUILTIN groups are looked up in the farm server's AD
                    // domain, since their SID has no domain part of its own.
                    if (pi.DistinguishedName == null)
                    {
                        if (AdLookup.IsBuiltin(sidObj))
                        {
                            if (!lookupInstance.DomainMapInfo.TryGetDomainInfoBySid(lookupInstance.FarmServerDomainInfo.AdDomainSid, out di))
                            {
                                logger.Fatal(string.Format("Can not find builtin principal domain by SID ({0})", lookupInstance.FarmServerDomainInfo.AdDomainSid));
                                throw new InvalidOperationException();
                            }
                        }
                        else if (!lookupInstance.DomainMapInfo.TryGetDomainInfoBySid(sidObj, out di))
                        {
                            logger.Fatal(string.Format("Can not find principal domain by SID ({0})", sidObj));
                            throw new InvalidOperationException();
                        }
                        // Domain-local lookups always go to the domain's own connection, never the
                        // global catalog.
                        LdapConnection conn = lookupInstance.GetDomainConnection(di.FullyQualifiedDomainName);

                        logger.Info(string.Format("Start searching principal info by SID ({0})", sidObj));
                        try
                        {
                            pi = SearchBySid(conn, di.DistinguishedName, pi.BinarySid, aiSync, aiSync);
                        }
                        catch (Exception ex)
                        {
                            if (ThrowPartialResult)
                            {
                                throw new PartialResultException(new MemberSearchResult(pi, new PrincipalInfo[0], null), ex);
                            }
                            else
                            {
                                throw;
                            }
                        }
                        logger.Info(string.Format("End searching principal info by SID ({0})", sidObj));

                        if (!CheckGroup(pi))
                        {
                            return GetNonGroupResult(pi);
                        }
                    }
                    else
                    {
                        logger.Info("Start searching domain info by DN (" + pi.DistinguishedName + ")");
                        lookupInstance.InitDomainMap();
                        if (!TryFindDomainByDn(pi.DistinguishedName, lookupInstance.DomainMapInfo.ForestDomains, out di))
                        {
                            logger.Fatal("Can not find principal domain by DN (" + pi.DistinguishedName + ")");
                            throw new InvalidOperationException();
                        }
                        logger.Info("End searching domain info by DN (" + pi.DistinguishedName + ")");
                    }

                    // Members are read from the group's own domain connection with the DN now on
                    // pi, which in the SID path is the DN returned by SearchBySid.
                    return SearchDomainLocal(lookupInstance.GetDomainConnection(di.FullyQualifiedDomainName), di, pi.DistinguishedName, rid, aiSync);
                }

                #endregion

                #region Global

                else if (pi.GroupType == GroupType.Global)
                {
                    logger.Info("Start searching domain info by DN (" + pi.DistinguishedName + ")");
                    lookupInstance.InitDomainMap();

                    DomainInfo di;
                    if (!TryFindDomainByDn(pi.DistinguishedName, lookupInstance.DomainMapInfo.ForestDomains, out di))
                    {
                        logger.Fatal("Can not find principal domain by DN (" + pi.DistinguishedName + ")");
                        throw new InvalidOperationException();
                    }

                    logger.Info("End searching domain info by DN (" + pi.DistinguishedName + ")");

                    // Global groups are searched on the domain's own connection, rooted at the
                    // domain DN; gcNotSupportedFlag is not consulted in this branch.
                    return SearchGlobalOrUniversal(lookupInstance.GetDomainConnection(di.FullyQualifiedDomainName), di, di.DistinguishedName, pi.DistinguishedName, rid, aiSync);
                }

                #endregion

                #region Universal

                else if (pi.GroupType == GroupType.Universal)
                {
                    logger.Info("Start searching domain info by DN (" + pi.DistinguishedName + ")");
                    lookupInstance.InitDomainMap();

                    DomainInfo di;
                    if (!TryFindDomainByDn(pi.DistinguishedName, lookupInstance.DomainMapInfo.ForestDomains, out di))
                    {
                        logger.Fatal("Can not find principal domain by DN (" + pi.DistinguishedName + ")");
                        throw new InvalidOperationException();
                    }
                    logger.Info("End searching domain info by DN (" + pi.DistinguishedName + ")");

                    LdapConnection conn = null;
                    string baseDn;
                    // With a known forest, the global catalog is searched with an empty base DN,
                    // which spans the whole forest; otherwise the search is confined to the
                    // group's domain. This choice depends only on ForestName.
                    if (di.ForestName != null)
                    {
                        conn = lookupInstance.GetGcConnection(di.ForestName);
                        baseDn = string.Empty;
                    }
                    else
                    {
                        conn = lookupInstance.GetDomainConnection(di.FullyQualifiedDomainName);
                        baseDn = di.DistinguishedName;
                    }

                    return SearchGlobalOrUniversal(conn, di, baseDn, pi.DistinguishedName, rid, aiSync);
                }

                #endregion

                else
                {
                    // Reached only when the type is still Unknown or a value not handled above.
                    logger.Fatal("Can not determine group type");
                    throw new InvalidOperationException();
                }

                #endregion
            }

            #region Sid

            private static void TraceInfoPrincipalInfo(ILog logger, string serverName, PrincipalInfo pi)
            {
                logger.Info(PrincipalInfoToString(serverName, pi));
            }

            private static void TraceDebugPrincipalInfo(ILog logger, string serverName, PrincipalInfo pi)
            {
                logger.Debug(PrincipalInfoToString(serverName, pi));
            }

            private static void TraceWarnPrincipalInfo(ILog logger, string serverName, PrincipalInfo pi)
            {
                logger.Warn(PrincipalInfoToString(serverName, pi));
            }

            /// <summary>
            /// One log line with the server and every identifying field of the principal. The SID
            /// prints as hyphen-separated hex, for example bytes {1,5} give "01-05", and empty when
            /// null; unset nullable flags print as empty text.
            /// </summary>
            private static string PrincipalInfoToString(string serverName, PrincipalInfo pi)
            {
                return "Server " + serverName + ". Search input: " + BitConverter.ToString(pi.BinarySid ?? new byte[0]) + ";"
                    + string.Format(" {0};", pi.IsSecurityPrincipal)
                    + " " + pi.LogonName + "; " + pi.DistinguishedName + ";"
                    + string.Format(" {0};", pi.IsGroup)
                    + string.Format(" {0};", pi.IsGroupSecurityEnabled)
                    + string.Format(" {0}", pi.GroupType);
            }

            /// <summary>
            /// Logs the principal and returns null; a null from Search tells EndInit callers there
            /// is no member stream.
            /// </summary>
            private IAsyncObject<PrincipalInfo> GetNonGroupResult(PrincipalInfo pi)
            {
                TraceInfoPrincipalInfo(logger, targetName, pi);
                logger.Info("Not a group. Exiting");
                return null;
            }

            /// <summary>
            /// Same contract as GetNonGroupResult, logged as a warning with the caller's message.
            /// </summary>
            private IAsyncObject<PrincipalInfo> GetNotFoundResult(PrincipalInfo pi, string message)
            {
                TraceWarnPrincipalInfo(logger, targetName, pi);
                logger.Warn(message);
                return null;
            }

            /// <summary>
            /// Checks that both identifiers are present, then derives the group's RID from the SID
            /// and the plain group name from the logon name for the two local searches.
            /// </summary>
            private IAsyncObject<PrincipalInfo> SearchServerLocal(byte[] binarySid, string logonName, ICollection<string> attributeList)
            {
                if (binarySid == null)
                {
                    throw new ArgumentNullException("binarySid");
                }

                if (logonName == null)
                {
                    throw new ArgumentNullException("logonName");
                }

                int groupRid = SidUtils.GetRidFromSid(binarySid);
                return SearchServerLocal(AdLookup.ExtractName(logonName), groupRid, attributeList);
            }

            /// <summary>
            /// Joins two paged streams: entries from the local group membership search by group
            /// name, and users found through the group RID, each converted to PrincipalInfo with
            /// the requested attributes set to null.
            /// </summary>
            private IAsyncObject<PrincipalInfo> SearchServerLocal(string groupName, int groupRid, ICollection<string> attributrList)
            {
                IAsyncObject<ICollection<LocalGroupMembersInfo2>> lugmiSearch = new PageAsyncSearchByGroupMembers(targetName, groupName, PageSize, impersonationContextRunner);
                IAsyncObject<ICollection<USER_INFO_3>> uiSearch = new PageAsyncSearchByPrimaryGroupId(targetName, groupRid, PageSize, impersonationContextRunner);

                IAsyncObject<PrincipalInfo> r1search = new AsyncObjectPageConverter<LocalGroupMembersInfo2, PrincipalInfo>(lugmiSearch, o => ConvertLugMember(o, attributrList));
                IAsyncObject<PrincipalInfo> r2search = new AsyncObjectPageConverter<USER_INFO_3, PrincipalInfo>(uiSearch, o => ConvertLu(o, attributrList));

                return new AsyncObjectList<PrincipalInfo>(new IAsyncObject<PrincipalInfo>[] { r1search, r2search });
            }

            /// <summary>
            /// Marks the member as a security-enabled group only when its SID usage is a group or
            /// well-known group and the SID is BUILTIN or has an account domain. GroupType is set
            /// to ServerLocal only for the server's local domain or BUILTIN, so a group from any
            /// other domain keeps the group type it was created with.
            /// </summary>
            private PrincipalInfo ConvertLugMember(LocalGroupMembersInfo2 o, ICollection<string> expectedAttributes)
            {
                PrincipalInfo pi = new PrincipalInfo();


                byte[] sid = new byte[o.Sid.BinaryLength];
                o.Sid.GetBinaryForm(sid, 0);
                pi.BinarySid = sid;
                pi.IsSecurityPrincipal = true;

                if ((o.SidUsage == SidNameUse.SidTypeGroup || o.SidUsage == SidNameUse.SidTypeWellKnownGroup)
                    && (AdLookup.IsBuiltin(o.Sid) || o.Sid.AccountDomainSid != null))
                {
                    pi.IsGroup = true;
                    pi.IsGroupSecurityEnabled = true;
                    if (o.Sid.AccountDomainSid == lookupInstance.FarmServerDomainInfo.LocalUsersDomainSid
                        || AdLookup.IsBuiltin(o.Sid))
                    {
                        pi.GroupType = GroupType.ServerLocal;
                    }
                }

                InsertEmptyAttributes(pi.AdditionalAttributes, expectedAttributes);

                // An unresolved SID gets no logon name, only its binary SID.
                if (o.SidUsage != SidNameUse.SidTypeUnknown)
                {
                    pi.LogonName = o.DomainAndName;
                }

                return pi;
            }

            /// <summary>
            /// Converts a user record from the RID-based search into a non-group principal in the
            /// server's local account domain.
            /// </summary>
            private PrincipalInfo ConvertLu(USER_INFO_3 o, ICollection<string> expectedAttributes)
            {
                PrincipalInfo pi = new PrincipalInfo();

                // Starts from the administrator SID of the local account domain and passes it with
                // usri3_user_id to SidUtils.SetRidToSid, so the resulting SID lies in the local
                // users domain.
                SecurityIdentifier sid = SidUtils.SetRidToSid(
                    new SecurityIdentifier(WellKnownSidType.AccountAdministratorSid, lookupInstance.FarmServerDomainInfo.LocalUsersDomainSid), o.usri3_user_id);
                byte[] sid2 = new byte[sid.BinaryLength];
                sid.GetBinaryForm(sid2, 0);
                pi.BinarySid = sid2;
                pi.IsSecurityPrincipal = true;
                pi.IsGroup = false;

                string domainName;
                if (AdLookup.IsBuiltin(sid))
                {
                    domainName = lookupInstance.FarmServerDomainInfo.BuiltinDomainName;
                }
                else
                {
                    domainName = lookupInstance.FarmServerDomainInfo.LocalUsersDomainName;
                }

                pi.LogonName = domainName + "\\" + o.usri3_name;

                InsertEmptyAttributes(pi.AdditionalAttributes, expectedAttributes);
                return pi;
            }

            /// <summary>
            /// Joins two paged streams for a domain-local group. The first is an LDAP search on
            /// member-of, rooted at the group's domain DN, returning full objects with the fixed
            /// identity attributes plus the requested ones. The second is a search over the group's
            /// member values, returning DN strings that ConvertAdObject2 filters. Requested and
            /// expected lists are the same, so missing attributes on the first stream become null
            /// keys.
            /// </summary>
            private IAsyncObject<PrincipalInfo> SearchDomainLocal(LdapConnection conn, DomainInfo groupDomain, string groupDn, int groupRid, ICollection<string> ariList)
            {
                List<string> requestedAttributesList = new List<string>();

                requestedAttributesList.Add("objectSid");
                requestedAttributesList.Add("sAMAccountName");
                requestedAttributesList.Add("distinguishedName");
                requestedAttributesList.Add("objectClass");
                requestedAttributesList.Add("objectCategory");
                requestedAttributesList.Add("groupType");
                requestedAttributesList.AddRange(ariList);

                IAsyncObject<ICollection<object>> parallelMemberOfSearch = new PageAsyncSearchLdapByMemberOf(conn, groupDomain.DistinguishedName, groupDn, groupRid, PageSize, AdLookup.LdapRequestTimeOut, requestedAttributesList.ToArray(), impersonationContextRunner);
                PageAsyncSearchLdapByMembers rangeSearch = new PageAsyncSearchLdapByMembers(conn, groupDn, PageSize, AdLookup.LdapRequestTimeOut, impersonationContextRunner);

                IAsyncObject<PrincipalInfo> r1search = new AsyncObjectPageConverter<object, PrincipalInfo>(parallelMemberOfSearch, o => ConvertAdObject(o, groupDomain, ariList, ariList));
                IAsyncObject<PrincipalInfo> r2search = new AsyncObjectConverter<string, PrincipalInfo>(new AsyncObjectPageConverter<string>(rangeSearch), 
                    o => ConvertAdObject2(o, groupDomain, lookupInstance.DomainMapInfo.ForestDomains));

                return new AsyncObjectList<PrincipalInfo>(new IAsyncObject<PrincipalInfo>[] { r1search, r2search });
            }

            /// <summary>
            /// Uses only the member-of search, rooted at baseDn. It passes an empty expected list
            /// to ConvertAdObject, so a requested attribute the object lacks is left out rather
            /// than added as null.
            /// </summary>
            private IAsyncObject<PrincipalInfo> SearchGlobalOrUniversal(LdapConnection conn, DomainInfo groupDomain, string baseDn, string groupDn, int groupRid, ICollection<string> attributeList)
            {
                List<string> attributes = new List<string>();
                attributes.Add("objectSid");
                attributes.Add("sAMAccountName");
                attributes.Add("distinguishedName");
                attributes.Add("objectClass");
                attributes.Add("objectCategory");
                attributes.Add("groupType");
                attributes.AddRange(attributeList);

                IAsyncObject<PrincipalInfo> parallelMemberOfSearch =
                    new AsyncObjectPageConverter<object, PrincipalInfo>(
                        new PageAsyncSearchLdapByMemberOf(conn, baseDn, groupDn, groupRid, 
                            PageSize, AdLookup.LdapRequestTimeOut, attributes.ToArray(), impersonationContextRunner),
                        o => ConvertAdObject(o, groupDomain, attributeList, new List<string>()));

                return new AsyncObjectList<PrincipalInfo>(new IAsyncObject<PrincipalInfo>[] { parallelMemberOfSearch });
            }

            /// <summary>
            /// Reads one object by SID and converts it with the SID kept as given. Throws
            /// IdentityNotMappedException when no entry matches, which Search wraps or rethrows
            /// according to ThrowPartialResult.
            /// </summary>
            private PrincipalInfo SearchBySid(LdapConnection conn, string baseDn, byte[] binarySid, ICollection<string> requestedList, ICollection<string> expectedList)
            {
                IDictionary pc;
                if (!TrySearchBySid(conn, baseDn, binarySid, expectedList, out pc))
                {
                    throw new IdentityNotMappedException(new SecurityIdentifier(binarySid, 0).Value);
                }

                PrincipalInfo pi = ConvertPropertyCollection(pc, binarySid, null);
                InsertAdditionalAttributes(pi.AdditionalAttributes, pc, requestedList, expectedList);

                return pi;
            }

            private static bool TrySearchBySid(LdapConnection conn, string baseDn, byte[] binarySid, ICollection<string> ariList, out IDictionary pc)
            {
                // Escapes every SID byte as a backslash and two hex digits for use as a binary
                // LDAP filter value; for example bytes 0x01, 0x05 become "\01\05".
                string sidHex = string.Join(string.Empty, new List<byte>(binarySid).ConvertAll(b => string.Format(CultureInfo.InvariantCulture, @"\{0:X2}", b)).ToArray());
                string filter = string.Format("(objectSid={0})", sidHex);

                List<string> attributes = new List<string>();
                attributes.Add("distinguishedName");
                attributes.Add("sAMAccountName");
                attributes.Add("groupType");
                attributes.Add("objectClass");
                attributes.Add("objectCategory");
                attributes.AddRange(ariList);

                SearchRequest sr = new SearchRequest(baseDn, filter, SearchScope.Subtree, attributes.ToArray());

                // Page size 0 and a runner that calls the action directly: the caller already runs
                // inside impersonationContextRunner through Search, and Begin/End are called back
                // to back, so the call is synchronous.
                LdapPageAsyncSearch search = new LdapPageAsyncSearch(conn, sr, 0, AdLookup.LdapRequestTimeOut, o => o());
                IAsyncResult iar = search.BeginSearch(null, null);

                // Only the first returned entry is used; any further matches are ignored.
                foreach (object o in search.EndSearch(iar))
                {
                    pc = AdHelper.GetAttributes(o);
                    return true;
                }

                pc = null;
                return false;
            }

            /// <summary>
            /// Reads the object at the DN itself: Base scope with the always-matching
            /// (objectClass=*) filter returns that one entry or none.
            /// </summary>
            private static bool TrySearchByDn(LdapConnection conn, string dn, ICollection<string> ariList, out IDictionary pc)
            {
                List<string> attributes = new List<string>();
                attributes.Add("sAMAccountName");
                attributes.Add("groupType");
                attributes.Add("objectClass");
                attributes.Add("objectCategory");
                attributes.Add("objectSid");
                attributes.AddRange(ariList);

                SearchRequest sr = new SearchRequest(dn, "(objectClass=*)", SearchScope.Base, attributes.ToArray());

                LdapPageAsyncSearch search = new LdapPageAsyncSearch(conn, sr, 0, AdLookup.LdapRequestTimeOut, o => o());
                IAsyncResult iar = search.BeginSearch(null, null);

                foreach (object o in search.EndSearch(iar))
                {
                    pc = AdHelper.GetAttributes(o);
                    return true;
                }

                pc = null;
                return false;
            }

            /// <summary>
            /// A SID passed in is cloned and marks the principal as a security principal; otherwise
            /// objectSid decides, and its absence marks a non-security principal. A passed DN wins
            /// over the directory's; otherwise GetDn requires exactly one value.
            /// </summary>
            private PrincipalInfo ConvertPropertyCollection(IDictionary pc, byte[] binarySid, string dn)
            {
                PrincipalInfo pi = new PrincipalInfo();

                if (binarySid != null)
                {
                    pi.BinarySid = (byte[])binarySid.Clone();
                    pi.IsSecurityPrincipal = true;
                }
                else
                {
                    byte[] bs;
                    if (TryGetBinarySid(pc, out bs))
                    {
                        pi.BinarySid = bs;
                        pi.IsSecurityPrincipal = true;
                    }
                    else
                    {
                        pi.IsSecurityPrincipal = false;
                    }
                }

                pi.GroupType = GetAdGroupType(pc);
                pi.IsGroup = IsAdGroup(pc);
                pi.IsGroupSecurityEnabled = IsAdGroupSecurityEnabled(pc);

                pi.DistinguishedName = dn != null ? dn : GetDn(pc);
                pi.LogonName = GetDownLevelLogonName(pc, pi.BinarySid);

                return pi;
            }

            #region AdditionalAttributes

            /// <summary>
            /// Copies the source into a case-insensitive dictionary, then walks the requested keys
            /// only. A key found in the source is copied under the requested spelling; a missing
            /// key is added as null only if it is also expected. Example: requested {mail, title},
            /// expected {}, source has "Mail" gives just insertTo["mail"].
            /// </summary>
            private static void InsertAdditionalAttributes(IDictionary insertTo, IDictionary insertFrom, ICollection<string> requestedtList, ICollection<string> expectedList)
            {
                IDictionary<string, object> requestedCopy = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                foreach (string key in insertFrom.Keys)
                {
                    requestedCopy[key] = insertFrom[key];
                }

                foreach (string key in requestedtList)
                {
                    if (requestedCopy.ContainsKey(key))
                    {
                        insertTo[key] = requestedCopy[key];
                    }
                    else if (expectedList.Contains(key))
                    {
                        insertTo[key] = null;
                    }
                }
            }

            /// <summary>
            /// Adds each listed key with a null value, overwriting any value already present.
            /// </summary>
            private static void InsertEmptyAttributes(IDictionary insertTo, ICollection<string> insertList)
            {
                foreach (string key in insertList)
                {
                    insertTo[key] = null;
                }
            }

            #endregion

            private bool TryFindDomainNameBySid(SecurityIdentifier sid, out string name)
            {
                DomainInfo di;
                if (lookupInstance.DomainMapInfo.TryGetDomainInfoBySid(sid, out di))
                {
                    name = di.Name;
                    return true;
                }
                else
                {
                    name = null;
                    return false;
                }
            }

            /// <summary>
            /// Succeeds only when the domain is known and has a non-empty PrincipalName, which
            /// GetDownLevelLogonName uses as the domain\ prefix.
            /// </summary>
            private bool TryFindDomainPrincipalNameBySid(SecurityIdentifier sid, out string name)
            {
                DomainInfo di;
                if (lookupInstance.DomainMapInfo.TryGetDomainInfoBySid(sid, out di) && !string.IsNullOrEmpty(di.PrincipalName))
                {
                    name = di.PrincipalName;
                    return true;
                }
                else
                {
                    name = null;
                    return false;
                }
            }

            /// <summary>
            /// Longest-suffix match with a case-sensitive EndsWith. For example,
            /// "CN=G,DC=child,DC=corp,DC=test" matches both "DC=corp,DC=test" and
            /// "DC=child,DC=corp,DC=test", and the longer, child domain is chosen.
            /// </summary>
            private bool TryFindDomainByDn(string o, ICollection<DomainInfo> forestDomains, out DomainInfo result)
            {
                result = null;
                foreach (DomainInfo item in forestDomains)
                {
                    if (o.EndsWith(item.DistinguishedName))
                    {
                        if (result == null || result.DistinguishedName.Length < item.DistinguishedName.Length)
                        {
                            result = item;
                        }
                    }
                }

                return result != null;
            }

            /// <summary>
            /// Exactly one DN value is required; zero or several values throw.
            /// </summary>
            private static string GetDn(IDictionary pc)
            {
                IList<string> dnList = AdHelper.GetPropertyValues<string>(pc, "distinguishedName");
                if (dnList.Count != 1)
                {
                    throw new InvalidOperationException("dnList");
                }

                return dnList[0];
            }

            /// <summary>
            /// A foreign security principal's class says nothing about what it stands for, so the
            /// result is null (unknown), which CheckGroup treats as a possible group. Otherwise the
            /// result is whether the class list contains "group".
            /// </summary>
            private static bool? IsAdGroup(IDictionary pc)
            {
                IList<string> objectClassList = AdHelper.GetPropertyValues<string>(pc, "objectClass");
                if (objectClassList.Contains("foreignSecurityPrincipal"))
                {
                    return null;
                }
                else
                {
                    return objectClassList.Contains("group");
                }
            }

            /// <summary>
            /// Reads the single groupType value and tests the global, domain-local and universal
            /// flags in that order, so the first set flag decides. A missing or multi-valued
            /// attribute gives Unknown.
            /// </summary>
            private static GroupType GetAdGroupType(IDictionary pc)
            {
                IList<string> groupTypeList = AdHelper.GetPropertyValues<string>(pc, "groupType");
                if (groupTypeList.Count == 1)
                {
                    uint groupType = (uint)int.Parse(groupTypeList[0]);

                    if ((groupType & (uint)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_GLOBAL_GROUP) > 0)
                    {
                        return GroupType.Global;
                    }
                    else if ((groupType & (uint)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP) > 0)
                    {
                        return GroupType.DomainLocal;
                    }
                    else if ((groupType & (uint)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_UNIVERSAL_GROUP) > 0)
                    {
                        return GroupType.Universal;
                    }
                    else
                    {
                        return GroupType.Unknown;
                    }
                }
                else
                {
                    return GroupType.Unknown;
                }
            }

            private static bool? IsAdGroupSecurityEnabled(IDictionary pc)
            {
                IList<string> groupTypeList = AdHelper.GetPropertyValues<string>(pc, "groupType");
                if (groupTypeList.Count == 1)
                {
                    // The security-enabled flag is the sign bit: for example a groupType of
                    // -2147483646 ANDed with int.MinValue is non-zero, so the result is true. A
                    // missing or multi-valued attribute gives null.
                    return (int.Parse(groupTypeList[0]) & int.MinValue) != 0;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// No objectSid means the entry is not a security principal (false); more than one
            /// value throws.
            /// </summary>
            private static bool TryGetBinarySid(IDictionary pc, out byte[] binarySid)
            {
                IList<byte[]> sidList = AdHelper.GetPropertyValues<byte[]>(pc, "objectSid");
                if (sidList.Count == 1)
                {
                    binarySid = sidList[0];
                    return true;
                }
                else if (sidList.Count == 0)
                {
                    binarySid = null;
                    return false;
                }
                else
                {
                    throw new InvalidOperationException("sidList");
                }
            }

            /// <summary>
            /// SIDs with an account domain get "DomainPrincipalName\sAMAccountName" only when there
            /// is exactly one account name and the domain has a principal name; otherwise null.
            /// Well-known SIDs without a domain part are resolved at the target server instead.
            /// </summary>
            private string GetDownLevelLogonName(IDictionary pc, byte[] binarySid)
            {
                if (binarySid == null)
                {
                    return null;
                }

                IList<string> samAccountNameList = AdHelper.GetPropertyValues<string>(pc, "sAMAccountName");

                SecurityIdentifier sid = new SecurityIdentifier(binarySid, 0);
                SecurityIdentifier sidDomain = sid.AccountDomainSid;
                if (sidDomain != null)
                {
                    string name;
                    if (samAccountNameList.Count == 1 && TryFindDomainPrincipalNameBySid(sidDomain, out name))
                    {
                        return name + "\\" + samAccountNameList[0];
                    }
                }
                else
                {
                    logger.Info("Start resolving SID (" + sid.Value + ") at '" + targetName + "'");
                    string logonName = AdLookup.ResolveSid(targetName, binarySid);
                    logger.Info("End resolving SID (" + sid.Value + ") at '" + targetName + "'");

                    return logonName;
                }

                return null;
            }

            /// <summary>
            /// Converts one member-of search entry into a PrincipalInfo with DN, group flags, SID,
            /// down-level name and attributes. Entries in the parent domain's
            /// ForeignSecurityPrincipals container are fully converted and then dropped by
            /// returning null.
            /// </summary>
            private PrincipalInfo ConvertAdObject(object o, DomainInfo parentGroupDomain, ICollection<string> requestedAttributes, ICollection<string> expectedAttributes)
            {
                IDictionary pc = AdHelper.GetAttributes(o);
                PrincipalInfo pi = new PrincipalInfo();

                pi.DistinguishedName = GetDn(pc);

                pi.IsGroup = IsAdGroup(pc);
                pi.IsGroupSecurityEnabled = IsAdGroupSecurityEnabled(pc);
                pi.GroupType = GetAdGroupType(pc);

                {
                    byte[] sb;
                    if (TryGetBinarySid(pc, out sb))
                    {
                        pi.BinarySid = sb;
                        pi.IsSecurityPrincipal = true;
                    }
                    else
                    {
                        pi.IsSecurityPrincipal = false;
                    }
                }

                pi.LogonName = GetDownLevelLogonName(pc, pi.BinarySid);
                InsertAdditionalAttributes(pi.AdditionalAttributes, pc, requestedAttributes, expectedAttributes);

                if (IsInForeignSecurityPrincipalContainer(pi.DistinguishedName, parentGroupDomain.DistinguishedName))
                {
                    return null;
                }
                else
                {
                    return pi;
                }
            }

            /// <summary>
            /// Filters member DNs from the member-value search. A DN whose longest matching forest
            /// domain is the group's own domain, and which is outside its ForeignSecurityPrincipals
            /// container, gives null; the member-of search in SearchDomainLocal is rooted at that
            /// domain. Example: parent DC=corp,DC=test: "CN=U,DC=corp,DC=test" gives null, while
            /// "CN=U,DC=child,DC=corp,DC=test" is returned with only its DN.
            /// </summary>
            private PrincipalInfo ConvertAdObject2(string o, DomainInfo parentGroupDomain, ICollection<DomainInfo> forestDomains)
            {
                if (o.EndsWith(parentGroupDomain.DistinguishedName, StringComparison.OrdinalIgnoreCase) && !IsInForeignSecurityPrincipalContainer(o, parentGroupDomain.DistinguishedName))
                {
                    string dn = string.Empty;
                    foreach (DomainInfo item in forestDomains)
                    {
                        if (o.EndsWith(item.DistinguishedName) && dn.Length < item.DistinguishedName.Length)
                        {
                            dn = item.DistinguishedName;
                        }
                    }

                    if (StringComparer.OrdinalIgnoreCase.Equals(parentGroupDomain.DistinguishedName, dn))
                    {
                        return null;
                    }
                }
                return new PrincipalInfo() { DistinguishedName = o };
            }

            private bool IsInForeignSecurityPrincipalContainer(string o, string parentGroupDomainDn)
            {
                // True when the DN lies under "CN=ForeignSecurityPrincipals," followed by the
                // given domain DN, compared case-insensitively.
                return o.EndsWith(string.Format(CultureInfo.InvariantCulture, @"CN=ForeignSecurityPrincipals,{0}", parentGroupDomainDn), StringComparison.OrdinalIgnoreCase);
            }

            #endregion
        }

        /// <summary>
        /// Set after the first Dispose call so later calls skip releasing the AdLookup again.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Releases the AdLookup that every SearchImpl from this lookup shares; only the disposing
        /// path touches it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    lookupInstance.Dispose();
                }
            }
            this.disposedValue = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
