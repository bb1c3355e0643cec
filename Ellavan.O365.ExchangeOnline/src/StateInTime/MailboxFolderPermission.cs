/*
 * Holds one immutable mailbox folder permission entry: a security identifier, the rights granted
 * to it, and whether it is the owner.
 */
namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    using System.Security.Principal;
    using ADA.ActiveDirectory.Services;
    using ADA.ExchangeServer;

    public class MailboxFolderPermission
    {
        readonly MailboxFolderMemberRights rights;
        readonly SecurityIdentifier sid;
        readonly bool isOwner;

        /// <summary>
        /// isOwner defaults to false, so ordinary entries can be built from just sid and rights.
        /// </summary>
        public MailboxFolderPermission(
            SecurityIdentifier sid,
            MailboxFolderMemberRights rights,
            bool isOwner = false)
        {
            this.sid = sid;
            this.rights = rights;
            this.isOwner = isOwner;
        }

        public MailboxFolderMemberRights Rights
        {
            get { return this.rights; }
        }

        public SecurityIdentifier Sid
        {
            get { return this.sid; }
        }

        public bool IsOwner
        {
            get { return this.isOwner; }
        }
    }
}
