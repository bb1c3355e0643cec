namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    /// <summary>
    /// Represents email information.
    /// </summary>
    public class MailAddressInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether notification is enabled.
        /// </summary>
        public bool Checked { get; set; }

        /// <summary>
        /// Gets or sets the email(s) that notifications are sent to.
        /// </summary>
        public string Mail { get; set; }
    }
}
