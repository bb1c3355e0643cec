namespace Ellavan.Common.EffectiveAccess
{
    /// <summary>
    /// Written for the build: the client context of one user or group SID, the concrete
    /// <see cref="T:Ellavan.Common.EffectiveAccess.AuthzSidClientContext" /> its callers create.
    /// Authz works out the SID's groups itself; more SIDs can be added with AddSidToContext.
    /// </summary>
    public class AuthzUserClientContext : global::Ellavan.Common.EffectiveAccess.AuthzSidClientContext
    {
        public AuthzUserClientContext(global::Ellavan.Common.EffectiveAccess.AuthzResourceManager resourceManager, global::System.Security.Principal.SecurityIdentifier sid)
            : base(resourceManager, global::AuthzContextFlags.None, sid)
        {
        }

        /// <summary>
        /// 011 and 111 pass false as the third argument: Authz then works out the SID's groups
        /// itself, as above. True skips the token groups (AUTHZ_SKIP_TOKEN_GROUPS).
        /// </summary>
        public AuthzUserClientContext(global::Ellavan.Common.EffectiveAccess.AuthzResourceManager resourceManager, global::System.Security.Principal.SecurityIdentifier sid, bool skipTokenGroups)
            : base(resourceManager, skipTokenGroups ? global::AuthzContextFlags.SkipTokenGroups : global::AuthzContextFlags.None, sid)
        {
        }
    }
}
