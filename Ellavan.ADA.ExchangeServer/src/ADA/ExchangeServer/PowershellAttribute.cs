namespace Ellavan.ADA.ExchangeServer
{
    /// <summary>
    /// Property names of membership rows and the object classes those rows carry.
    /// </summary>
    internal static class PowershellAttribute
    {
        internal const string ObjectClass = "ObjectClass";
        internal const string Guid = "Guid";
        internal const string SamAccountName = "SamAccountName";
        internal const string Name = "Name";

        internal const string Member = "Member";
        internal const string Recipient = "Recipient";
        internal const string MailUser = "MailUser";
        internal const string Mailbox = "Mailbox";
        internal const string MailPublicFolder = "MailPublicFolder";
        internal const string User = "User";
        internal const string UserMailbox = "UserMailbox";
        internal const string MailDistributionGroup = "MailDistributionGroup";

        internal const string Group = "Group";
        internal const string UniversalSecurityGroup = "UniversalSecurityGroup";
        internal const string MailUniversalSecurityGroup = "MailUniversalSecurityGroup";
        internal const string MailUniversalDistributionGroup = "MailUniversalDistributionGroup";
        internal const string RoleGroup = "RoleGroup";
        internal const string DistributionGroup = "DistributionGroup";
    }
}
