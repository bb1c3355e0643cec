namespace Ellavan.O365.MailboxAuditLog
{
    using System.Management.Automation;

    using Ellavan.ADA.ExchangeServer;

    /// <summary>
    /// Parses serialized PowerShell output to <see cref="PSMailbox"/>
    /// </summary>
    public class SerializationDataPsMailboxParser : IPsMailboxParser
    {
        /// <inheritdoc/>
        public PSMailbox Parse(PSObject psObject)
        {
            // Conversion is delegated to the shared helper, so this parser adds no rules of its
            // own.
            return MailboxEnumeratorUtils.ToMailbox(psObject);
        }
    }
}
