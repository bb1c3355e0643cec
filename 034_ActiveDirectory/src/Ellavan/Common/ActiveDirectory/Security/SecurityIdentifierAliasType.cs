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
        Other
    }
}
