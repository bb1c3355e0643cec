namespace Ellavan.Common.ActiveDirectory.Security
{
    /// <summary>
    /// Specifies common types of security identifiers.
    /// </summary>
    public enum SecurityIdentifierAliasType
    {
        /// <summary>
        /// User account from Active Directory domain or Active Directory domain forest.
        /// </summary>
        User,

        /// <summary>
        /// Security group from Active Directory domain or Active Directory domain forest.
        /// </summary>
        Group,

        /// <summary>
        /// Foreign security principal.
        /// </summary>
        ForeignSecurityPrincipal,

        /// <summary>
        /// Other type.
        /// </summary>
        Other,

        /// <summary>
        /// The names 011's RootDomainSidAliasResolver reads: it resolves Domain and Forest aliases
        /// (their own SID, or the domain SID plus the RID) and WellKnown ones (their own SID). The
        /// domain-relative aliases here are typed Group or User and the well-known principals
        /// ForeignSecurityPrincipal, so the names take those values.
        /// </summary>
        Domain = Group,
        Forest = User,
        WellKnown = ForeignSecurityPrincipal
    }
}
