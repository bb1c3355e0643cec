namespace Ellavan.NOMBA.Settings
{
    /// <summary>
    /// Attribute names of a Get-MailboxDatabase result that DatabaseSearcher reads.
    /// </summary>
    internal static class NombaConstants
    {
        internal const string IdentityAttr = "Identity";
        internal const string ServerMounted = "Mounted";
    }
}
