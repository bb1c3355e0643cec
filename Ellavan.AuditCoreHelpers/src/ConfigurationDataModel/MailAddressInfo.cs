namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    /// <summary>
    /// Email address for sending notifications about events
    /// </summary>
    public class MailAddressInfo
    {
        /// <summary>
        /// Marks whether this address is selected to receive mail.
        /// </summary>
        public bool Checked { get; set; }

        public string Mail { get; set; }
    }
}
