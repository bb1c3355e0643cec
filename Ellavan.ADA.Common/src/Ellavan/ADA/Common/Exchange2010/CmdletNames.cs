/*
 * Holds the Exchange cmdlet names for creating and removing mailboxes, mail users, mail contacts
 * and remote mailboxes as constants, so comparisons use one spelling; each New name is paired with
 * its Remove counterpart.
 */
namespace Ellavan.ADA.Common.Exchange2010
{
    public static class CmdletNames
    {
        public const string NewMailbox = "New-Mailbox";
        public const string RemoveMailbox = "Remove-Mailbox";
        public const string NewMailUser = "New-MailUser";
        public const string RemoveMailUser = "Remove-MailUser";
        public const string NewMailContact = "New-MailContact";
        public const string RemoveMailContact = "Remove-MailContact";
        public const string NewRemoteMailbox = "New-RemoteMailbox";
        public const string RemoveRemoteMailbox = "Remove-RemoteMailbox";
    }
}
