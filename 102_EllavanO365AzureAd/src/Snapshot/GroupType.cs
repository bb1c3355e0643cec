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
    }
}
