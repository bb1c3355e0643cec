namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Differentiates requests by type<see cref="DiffQueryRequestType"/>
    /// </summary>
    public enum DiffQueryRequestType
    {
        /// <summary>
        /// Query directory objects
        /// </summary>
        DirectoryObjects,

        /// <summary>
        /// Query users and groups separately
        /// </summary>
        UsersGroupsSplitted,

        /// <summary>
        /// Query users, groups and membership endpoints separately. Users, groups, and memberships might overlap with <see cref="DirectoryObjects"/>
        /// </summary>
        UsersGroupsMembershipSplitted
    }
}
