namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// Kinds of group held in snapshots, also stored as a value type in object properties.
    /// </summary>
    public enum GroupType
    {
        SecurityAssigned,
        SecurityDynamic,
        MailEnabledSecurity,
        DistributionAssigned,
        DynamicDistribution,
        RoleGroup,
        Microsoft365,

        // Lost from the tree: AzureDatabaseSession stores only the group types that sort before
        // the dynamic ones.
        Dynamic = SecurityDynamic,
    }
}
