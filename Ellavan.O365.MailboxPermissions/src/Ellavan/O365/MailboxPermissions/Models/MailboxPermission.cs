/*
 * Holds one parsed mailbox permission entry: which user holds which access rights on which
 * mailbox, plus owner, deny and inheritance flags.
 */
using System.Collections.Generic;

namespace Ellavan.O365.MailboxPermissions.Models
{
    public class MailboxPermission
    {
        public string MailboxIdentity { get; set; }
        public string User { get; set; }
        public string UserSid { get; set; }
        public bool IsOwner { get; set; }
        public IReadOnlyCollection<MailboxAccessRight> AccessRights { get; set; }
        public bool IsInherited { get; set; }
        public bool Deny { get; set; }
        public string InheritanceType { get; set; }
    }
}
