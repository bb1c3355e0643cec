namespace Ellavan.O365.MailboxAuditLog
{
    using System.Management.Automation;

    using Ellavan.ADA.ExchangeServer;

    /// <summary>
    /// Provides method to parse PowerShell output to <see cref="PSMailbox"/>
    /// </summary>
    public interface IPsMailboxParser
    {
        /// <summary>
        /// Parses command result to the <see cref="PSMailbox"/>
        /// </summary>
        /// <param name="psObject">Data obtained from PowerShell session</param>
        /// <returns><see cref="PSMailbox"/> containing required data</returns>
        PSMailbox Parse(PSObject psObject);
    }
}
