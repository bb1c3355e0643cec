/*
 * Resolves a principal query against a Graph directory client and, when asked, pages through the
 * members or owners associated with it. MemberSearchLookup builds a MemberSearchImpl for each
 * request, and that class hands every call to a PrincipalResolver. The resolver's init step runs
 * the ResolveYieldResult coroutine. The coroutine first looks up the queried principal by object
 * id or by decoded claim, then picks a paged query for group members, group owners or role
 * members. Every resolver shares the lookup's directory client, name formatter and logger, and a
 * null init result ends the search with no associated principals.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.AsyncUtil.Paging;
using Ellavan.Common.SitLib.Utils;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.Sit.GroupMembership;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.GroupMembers;

/// <summary>
/// Lookup entry point that holds the shared directory client and logger and creates a fresh
/// resolver for each search request.
/// </summary>
internal sealed class MemberSearchLookup : LookupBase<MemberSearchRequest, MemberSearchResult>
{
    /// <summary>
    /// The Graph client is built once here and reused by every resolver from CreateSearchImpl, so
    /// all searches of this lookup go through the same connection and target name.
    /// </summary>
    public MemberSearchLookup(ICloudConnection connection, string targetName, Common.Logging.ILog logger)
    {
        m_graphGetter = new MsGraphConnectionProvider(connection, targetName, logger);
        m_findSorter = ResolverRegistry.Fallback;
        m_logger = AdapterFactory.Create(logger);
    }
    #region LookupBase implementation

    /// <summary>
    /// Decides whether a decoded claim can be looked up in the directory. Claims from the Windows,
    /// STS or role provider issuers are rejected. Non-identity claims are accepted, but identity
    /// claims only when their claim type is LogonName. For example, an identity claim of another
    /// claim type returns false, while a group claim from another issuer returns true. An invalid
    /// claim throws rather than returning false.
    /// </summary>
    public static bool IsResolvableClaim(ClaimDecoding claim)
    {
        if (!claim.IsValid)
        {
            throw new ArgumentOutOfRangeException("Invalid claim type", claim.Name, null);
        }
        if (claim.IssuerType == (byte)ClaimIssuerType.WindowsClaims || claim.IssuerType == (byte)ClaimIssuerType.Sts
            || claim.IssuerType == (byte)ClaimIssuerType.RoleProvider)
        {
            return false;
        }
        return claim.IdentityType != (byte)IdentityClaim.Identity || claim.CompareClaimType((byte)ClaimType.LogonName);
    }

    /// <summary>
    /// Each call gets its own resolver, which clones the request principal, so concurrent searches
    /// do not share query state.
    /// </summary>
    public override ISearchImpl<MemberSearchRequest, MemberSearchResult> CreateSearchImpl(MemberSearchRequest request)
    {
        var principal = request.Principal;
        var associatedPrincipals = request.AssociatedPrincipals;

        return new MemberSearchImpl(new PrincipalResolver(principal, associatedPrincipals, request.PageSize, this));
    }
    #endregion

    #region private

    /// <summary>
    /// Thin adapter that exposes the resolver through the search interface and packs its output
    /// into MemberSearchResult.
    /// </summary>
    protected sealed class MemberSearchImpl : ISearchImpl<MemberSearchRequest, MemberSearchResult>
    {
        public MemberSearchImpl(PrincipalResolver resolver)
        {
            m_resolver = resolver;
        }

        public void Abort(IAsyncResult asyncResult)
        {
            m_resolver.Abort(asyncResult);
        }

        public IAsyncResult BeginSearch(AsyncCallback callback, object state)
        {
            return m_resolver.BeginSearch(callback, state);
        }

        public bool Completed
        {
            get { return m_resolver.Completed; }
        }

        /// <summary>
        /// The result carries a clone of the resolved principal, not the caller's query. The
        /// continuation is passed on only while the resolver is unfinished, so a null continuation
        /// tells the caller there are no more pages.
        /// </summary>
        public MemberSearchResult EndSearch(IAsyncResult asyncResult, byte[] continuation)
        {
            ICollection<PrincipalInfo> principals = m_resolver.EndSearch(asyncResult);
            return new MemberSearchResult(m_resolver.CloneCurrentPrincipal(), principals, Completed ? null : continuation);
        }

        /// <summary>
        /// Reads the size from the request rather than from the resolver, so a size set later
        /// through SetPageSize is not reflected here.
        /// </summary>
        public int GetPageSize(MemberSearchRequest request)
        {
            return request.PageSize;
        }

        public void SetPageSize(int pageSize)
        {
            m_resolver.PageSize = pageSize;
        }

        private PrincipalResolver m_resolver;
    }

    /// <summary>
    /// Runs the two-phase search: an init coroutine that resolves the query principal and picks a
    /// paged source, followed by base-class paging over that source.
    /// </summary>
    protected sealed class PrincipalResolver : SearchImplBase<PrincipalInfo>
    {
        public PrincipalResolver(PrincipalInfo query, AssociatedPrincipalType type, int pageSize, MemberSearchLookup parent) :
            base(pageSize)
        {
            m_query = (PrincipalInfo)query.Clone();
            // m_findQuery stays as the caller's original query. Its ClaimEncodedName is copied
            // back onto m_query after the directory lookup replaces m_query.
            m_findQuery = (PrincipalInfo)query.Clone();

            m_query = (PrincipalInfo)query.Clone();

            PageSize = pageSize;

            m_graphGetter = parent.m_graphGetter;
            m_findSorter = parent.m_findSorter;
            m_associatedType = type;
            logger = parent.m_logger;
        }

        /// <summary>
        /// Returns a copy so that callers holding the result cannot change the resolver's current
        /// principal.
        /// </summary>
        public PrincipalInfo CloneCurrentPrincipal()
        {
            return (PrincipalInfo)m_query.Clone();
        }

        /// <summary>
        /// A principal whose IsGroupClaim is unset counts as not a group, so it takes the "other
        /// claim" path in the coroutine.
        /// </summary>
        private static bool IsGroupClaimType(PrincipalInfo pi)
        {
            if (pi.IsGroupClaim.HasValue)
            {
                return pi.IsGroupClaim.Value;
            }
            return false;
        }

        /// <summary>
        /// Each associated principal produced by paging is logged at debug level with the same
        /// fields as the query.
        /// </summary>
        protected override void OnResult(PrincipalInfo result)
        {
            LogDebug(logger, targetName, result);
        }

        /// <summary>
        /// The init result is the IAsyncObject the coroutine stores in Result. A null value means
        /// the search has no associated principals to page.
        /// </summary>
        protected override IAsyncResult BeginInit(AsyncCallback callback, object state)
        {
            return new ResolveYieldResult(this, callback, state);
        }

        protected override IAsyncObject<PrincipalInfo> EndInit(IAsyncResult result)
        {
            return AsyncResultBase<IAsyncObject<PrincipalInfo>>.End<ResolveYieldResult>(result);
        }

        protected override void AbortInit(IAsyncResult asyncResult)
        {
            AsyncResultBase.Abort<ResolveYieldResult>(asyncResult);
        }

        #region Service functions

        private static void LogInfo(ILog logger, string targetName, PrincipalInfo pi)
        {
            logger.Info(BaseInfoMessage(targetName, pi));
        }

        private static void LogDebug(ILog logger, string targetName, PrincipalInfo pi)
        {
            logger.Debug(BaseInfoMessage(targetName, pi));
        }

        private static string BaseInfoMessage(string targetName, PrincipalInfo pi)
        {
            return targetName + " - '" + pi.LogonName + "' '" + pi.ClaimEncodedName + "' '" + pi.DisplayName + "' '" + pi.AadObjectId + "': " +
                $"{nameof(pi.IsGroupClaim)}='{pi.IsGroupClaim}' " +
                $"{nameof(pi.IsSecurityGroupClaim)}='{pi.IsSecurityGroupClaim}' " +
                $"{nameof(pi.GroupClaimType)}='{pi.GroupClaimType}'.";
        }

        /// <summary>
        /// The three skip helpers only log the principal and a reason, then return null so the
        /// coroutine completes without a paged source.
        /// </summary>
        private IAsyncObject<PrincipalInfo> ProcessSkippedValidClaimNoMatch(PrincipalInfo pi)
        {
            LogInfo(logger, targetName, pi);
            logger.Info("Result SearchStatus.Complete: Return valid claim without matching groups.");
            return null;
        }

        private IAsyncObject<PrincipalInfo> ProcessSkippedOtherClaim(PrincipalInfo pi)
        {
            LogInfo(logger, targetName, pi);
            logger.Info("Result SearchStatus.Complete: Identity claim from another issuer.");
            return null;
        }

        private IAsyncObject<PrincipalInfo> ProcessSkippedUnsupportedClaim(PrincipalInfo pi)
        {
            LogInfo(logger, targetName, pi);
            logger.Warn("Result SearchStatus.Complete: Unsupported claim type.");
            return null;
        }

        /// <summary>
        /// Members are paged with the flag false, and role members below use the same query type
        /// with the flag true. Each page of SuperPrincipalObject is mapped to PrincipalInfo, and
        /// the PageSize current at this call is used.
        /// </summary>
        private IAsyncObject<PrincipalInfo> GetGroupMembers(GraphDirectoryClient client, string aadObjectId)
        {
            return new AsyncObjectPageConverter<SuperPrincipalObject, PrincipalInfo>(
                new FlaggedPrincipalQuery(client, aadObjectId, false, PageSize),
                PrincipalInfoMapper.ToPrincipalInfo);
        }

        /// <summary>
        /// Owners come from a different query type than members and are mapped in the same way.
        /// </summary>
        private IAsyncObject<PrincipalInfo> GetGroupOwners(GraphDirectoryClient client, string aadObjectId)
        {
            return new AsyncObjectPageConverter<SuperPrincipalObject, PrincipalInfo>(
                new PrincipalQuery(client, aadObjectId, PageSize),
                PrincipalInfoMapper.ToPrincipalInfo);
        }

        private IAsyncObject<PrincipalInfo> GetRoleMembers(GraphDirectoryClient client, string roleObjectId)
        {
            return new AsyncObjectPageConverter<SuperPrincipalObject, PrincipalInfo>(
                new FlaggedPrincipalQuery(client, roleObjectId, true, PageSize),
                PrincipalInfoMapper.ToPrincipalInfo);
        }

        #endregion

        #region Find functions

        private IAsyncResult BeginFindUser(string claimValue, AsyncCallback callback, object state)
        {
            return m_graphGetter.BeginGetUser(claimValue, callback, state);
        }

        /// <summary>
        /// A lookup that finds nothing becomes IdentityNotMappedException keyed by the claim value,
        /// so init fails instead of yielding a null principal.
        /// </summary>
        private PrincipalInfo EndFindUser(string claimValue, IAsyncResult asyncResult)
        {
            UserObject so;
            if (!m_graphGetter.TryEndGetUser(claimValue, asyncResult, out so))
            {
                throw new IdentityNotMappedException(claimValue);
            }
            return PrincipalInfoMapper.ToUserPrincipalInfo(so);
        }

        private void CancelFind(IAsyncResult asyncResult)
        {
            m_graphGetter.CancelRequest(asyncResult);
        }

        private IAsyncResult BeginFindPrincipal(string claimValue, AsyncCallback callback, object state)
        {
            return m_graphGetter.BeginFetchSuperPrincipal(claimValue, callback, state);
        }

        /// <summary>
        /// Same not-found rule as EndFindUser, but for any directory principal found by object id
        /// or claim value.
        /// </summary>
        private PrincipalInfo EndFindPrincipal(string claimValue, IAsyncResult asyncResult)
        {
            SuperPrincipalObject so;
            if (!m_graphGetter.TryEndGetSuperPrincipal(claimValue, asyncResult, out so))
            {
                throw new IdentityNotMappedException(claimValue);
            }
            return PrincipalInfoMapper.ToPrincipalInfo(so);
        }

        #endregion
        #region ResolveYieldResult

        /// <summary>
        /// Coroutine-based async result whose steps are driven by the yields in CreateEnum.
        /// </summary>
        internal sealed class ResolveYieldResult : AsyncYieldResult<IAsyncObject<PrincipalInfo>>
        {
            public ResolveYieldResult(PrincipalResolver parent, AsyncCallback callback, object state) : base(callback, state)
            {
                m_parent = parent;
                m_logger = parent.logger;
                m_targetName = parent.targetName;
                Init();
            }
            #region Coroutine

            /// <summary>
            /// Each directory call follows one pattern: Begin with OnAsyncEnd as callback, yield
            /// only if WaitRequired says the call has not finished yet (registering CancelFind for
            /// abort), then End to take the result.
            /// </summary>
            protected override IEnumerable<object> CreateEnum()
            {
                ClaimDecoding claim;
                IAsyncResult result;

                LogDebug(m_logger, m_targetName, m_parent.m_query);
                m_logger.Debug(string.Format("SearchState.InitState.BeginInitState associatedType={0}", m_parent.m_associatedType));

                // At least one of the two keys must be present. When both are set, the object id
                // wins and the claim is never decoded.
                if (m_parent.m_query.ClaimEncodedName == null && m_parent.m_query.AadObjectId == null)
                {
                    throw new ArgumentNullException(
                        "Required field of PrincipalInfo query paramter is null: input.ClaimEncodedName or input.AadObjectId are null.");
                }
                if (m_parent.m_query.AadObjectId != null)
                {
                    result = m_parent.BeginFindPrincipal(m_parent.m_query.AadObjectId, OnAsyncEnd, null);
                    if (WaitRequired(x => m_parent.CancelFind(x), result))
                    {
                        yield return null;
                    }
                    m_parent.m_query = m_parent.EndFindPrincipal(m_parent.m_query.AadObjectId, result);
                }
                else if (m_parent.m_query.ClaimEncodedName != null)
                {
                    claim = new ClaimDecoding(m_parent.m_query.ClaimEncodedName);
                    if (!claim.IsValid)
                    {
                        throw new ArgumentOutOfRangeException(
                            "Required field of PrincipalInfo query paramter is null: input.ClaimEncodedName or input.AadObjectId are null.",
                            m_parent.m_query.ClaimEncodedName, null);
                    }
                    // An unsupported claim ends init with a null result and a warning instead of
                    // an exception.
                    if (!IsResolvableClaim(claim))
                    {
                        Result = m_parent.ProcessSkippedUnsupportedClaim(m_parent.m_query);
                        OnComplete();
                        yield break;
                    }

                    // Identity claims are resolved as users; every other accepted claim is
                    // resolved as a generic directory principal by its claim value.
                    if (claim.IsIdentity)
                    {
                        result = m_parent.BeginFindUser(claim.ClaimValue, OnAsyncEnd, null);
                        if (WaitRequired(x => m_parent.CancelFind(x), result))
                        {
                            yield return null;
                        }
                        m_parent.m_query = m_parent.EndFindUser(claim.ClaimValue, result);
                    }
                    else
                    {
                        result = m_parent.BeginFindPrincipal(claim.ClaimValue, OnAsyncEnd, null);
                        if (WaitRequired(x => m_parent.CancelFind(x), result))
                        {
                            yield return null;
                        }
                        m_parent.m_query = m_parent.EndFindPrincipal(claim.ClaimValue, result);
                    }
                    claim = null;
                }

                // The looked-up principal replaces the query, but it keeps the caller's encoded
                // claim. When the lookup was by object id and no claim was given, this sets
                // ClaimEncodedName to null.
                m_parent.m_query.ClaimEncodedName = m_parent.m_findQuery.ClaimEncodedName;

                // With no associated type requested, only the resolved principal is returned, with
                // no paged members.
                if (m_parent.m_associatedType == AssociatedPrincipalType.None)
                {
                    Result = m_parent.ProcessSkippedValidClaimNoMatch(m_parent.m_query);
                    OnComplete();
                    yield break;
                }

                // The principal resolved fine but is not a group, so it has no members or owners
                // to page.
                if (!PrincipalResolver.IsGroupClaimType(m_parent.m_query))
                {
                    Result = m_parent.ProcessSkippedOtherClaim(m_parent.m_query);
                    OnComplete();
                    yield break;
                }

                // Group plus Members gives group members, Group plus Owners gives group owners,
                // and Role plus Members gives role members. Any other associated type throws.
                if (m_parent.m_query.GroupClaimType == GroupClaimType.Group)
                {
                    if (m_parent.m_associatedType == AssociatedPrincipalType.Members)
                    {
                        Result = m_parent.GetGroupMembers(m_parent.m_graphGetter, m_parent.m_query.AadObjectId);
                    }
                    else if (m_parent.m_associatedType == AssociatedPrincipalType.Owners)
                    {
                        Result = m_parent.GetGroupOwners(m_parent.m_graphGetter, m_parent.m_query.AadObjectId);
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("m_associatedType", m_parent.m_associatedType, null);
                    }
                }
                else if (m_parent.m_query.GroupClaimType == GroupClaimType.Role)
                {
                    if (m_parent.m_associatedType == AssociatedPrincipalType.Members)
                    {
                        Result = m_parent.GetRoleMembers(m_parent.m_graphGetter, m_parent.m_query.AadObjectId);
                    }
                    else if (m_parent.m_associatedType == AssociatedPrincipalType.Owners)
                    {
                        // Roles have no owner query here, so Owners on a role yields no associated
                        // principals.
                        Result = null;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("m_associatedType", m_parent.m_associatedType, null);
                    }
                }
                else
                {
                    // A group claim whose GroupClaimType is neither Group nor Role cannot be
                    // paged, and init fails.
                    m_logger.Fatal("SearchState.InitState.Invalid m_query type !");
                    throw new InvalidOperationException();
                }

                // Completion is signalled before the final yield, so the chosen paged source is
                // available once the coroutine ends.
                OnComplete();
                yield return null;
            }

            #endregion

            private ILog m_logger;
            private string m_targetName;
            private PrincipalResolver m_parent;
        }
        #endregion

        /// <summary>
        /// The resolved principal after init, and before that the cloned caller query.
        /// </summary>
        private PrincipalInfo m_query;
        private PrincipalInfo m_findQuery;
        private GraphDirectoryClient m_graphGetter;
        private INameFormatter m_findSorter;
        private AssociatedPrincipalType m_associatedType;
    }
    #endregion

    private ILog m_logger;
    private GraphDirectoryClient m_graphGetter;
    private INameFormatter m_findSorter;
}
