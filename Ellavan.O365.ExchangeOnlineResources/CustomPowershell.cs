namespace Ellavan.O365.ExchangeOnlineResources.CustomPowershell
{
    /// <summary>
    /// Missing from the tree; written from its callers (114's NombaOnlineConfigServerNames and
    /// NewMailboxAnalyzer): the account node names (the same as CollectorResources') and the date
    /// format of a cmdlet filter.
    /// </summary>
    public static class CustomCmdlets
    {
        public const string CloudAccountInfo = CollectorResources.CloudAccountInfo;
        public const string CloudAccountUserNameProperty = CollectorResources.CloudAccountInfoUserName;
        public const string CloudAccountPasswordProperty = CollectorResources.CloudAccountInfoPassword;

        /// <summary>The form of a date in an Exchange filter ("WhenCreated -ge '...'").</summary>
        public const string DateFormat = "MM/dd/yyyy HH:mm:ss";
    }
}
