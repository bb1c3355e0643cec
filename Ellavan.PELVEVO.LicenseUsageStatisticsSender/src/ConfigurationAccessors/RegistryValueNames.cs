namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors
{
    /// <summary>
    /// Names of the values that the sender reads and writes under its registry key.
    /// </summary>
    internal static class RegistryValueNames
    {
        /// <summary>Address the usage report is posted to, in place of the built-in one.</summary>
        public const string SendingUrl = "SendingUrl";

        /// <summary>Day of the last failed send, kept until a send succeeds.</summary>
        public const string LastFailureSendingDate = "LastFailureSendingDate";
    }
}
