using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions
{
    /// <summary>
    /// Missing from the tree; written from its caller (MailboxMembershipCollector): the names it
    /// gives directory groups and members. The group types are the Exchange recipient type names
    /// that 016's PowershellMembershipResolver resolves membership for.
    /// </summary>
    public static class SecurityPrincipalExtension
    {
        /// <summary>The Microsoft Graph field that tells a directory-synchronized object.</summary>
        public const string DirSyncEnabledKey = "onPremisesSyncEnabled";

        public static readonly string AdvancedGroupObjectType = RecipientTypeDetails.MailUniversalSecurityGroup.ToString();

        public static readonly string DistributionGroupObjectType = RecipientTypeDetails.MailUniversalDistributionGroup.ToString();

        public static readonly string GroupMailboxObjectType = RecipientTypeDetails.GroupMailbox.ToString();
    }
}
