using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions
{
    /// <summary>
    /// Missing from the tree; written from its caller (SecurityPrincipalGroupConverter).
    /// </summary>
    public static class PSExchangeConsts
    {
        /// <summary>The recipient type of Microsoft 365 group mailboxes (016's RecipientTypeDetails).</summary>
        public static readonly string GROUP_MAILBOX = RecipientTypeDetails.GroupMailbox.ToString();
    }
}
