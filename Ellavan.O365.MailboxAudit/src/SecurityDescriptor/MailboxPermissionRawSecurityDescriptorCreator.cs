/*
 * Builds a raw security descriptor with one discretionary ACE per non-null mailbox permission. The
 * control flags come from the permission count, and both owner and group are the Self well-known
 * SID. Each ACE's mask is the OR of the permission's access rights, and its type follows the Deny
 * flag.
 */
namespace Ellavan.O365.MailboxAudit.SecurityDescriptor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;

    using Ellavan.O365.MailboxPermissions.Models;
    using Ellavan.O365.MailboxAudit.SecurityDescriptor.Exceptions;

    internal class MailboxPermissionRawSecurityDescriptorCreator : IMailboxPermissionSecurityDescriptorCreator
    {
        public GenericSecurityDescriptor Create(IEnumerable<MailboxPermission> e)
        {
            RawSecurityDescriptor rawSecurityDescriptor;
            int aceIndex = 0;
            // Materializes the input once, so that Count sets the flags and a lazy source is not
            // enumerated twice. A null input makes ToArray throw.
            ICollection<MailboxPermission> mailboxPermissions = e as ICollection<MailboxPermission> ?? e.ToArray();

            rawSecurityDescriptor = new RawSecurityDescriptor(
                GetControlFlags(mailboxPermissions.Count),
                new SecurityIdentifier(WellKnownSidType.SelfSid, null),
                new SecurityIdentifier(WellKnownSidType.SelfSid, null), 
                null, 
                new RawAcl(RawAcl.AclRevision, 0));

            foreach (MailboxPermission mailboxPermission in mailboxPermissions)
            {
                // Null entries are skipped but are still counted for the flags. For example, one
                // real entry plus one null entry still gives the auto-inherited flag.
                if (mailboxPermission != null)
                {
                    if (string.IsNullOrWhiteSpace(mailboxPermission.UserSid))
                    {
                        throw new ArgumentException("Cannot create SecurityDescriptor: UserSid should be a not empty string", nameof(e));
                    }

                    int accessRights = 0;

                    if (mailboxPermission.AccessRights != null)
                    {
                        foreach (MailboxAccessRight accessRight in mailboxPermission.AccessRights)
                        {
                            // Example: rights with values 1 and 4 give mask 5. A null rights list
                            // gives mask 0.
                            accessRights |= (int)accessRight;
                        }
                    }

                    CommonAce commonAce = new CommonAce(AceFlags.ContainerInherit, mailboxPermission.Deny ? AceQualifier.AccessDenied : AceQualifier.AccessAllowed, accessRights, new SecurityIdentifier(mailboxPermission.UserSid), false, Array.Empty<byte>());

                    // aceIndex grows only when an ACE is added, so the ACEs keep the input order
                    // with no gaps.
                    rawSecurityDescriptor.DiscretionaryAcl.InsertAce(aceIndex++, commonAce);
                }
            }

            return rawSecurityDescriptor;
        }

        private static ControlFlags GetControlFlags(int securityPrincipalsCount)
        {
            // Example: three permissions give a count of 3 and return here with the present and
            // auto-inherited flags.
            if (securityPrincipalsCount >= 2)
            {
                return ControlFlags.DiscretionaryAclPresent | ControlFlags.DiscretionaryAclAutoInherited;
            }

            switch (securityPrincipalsCount)
            {
                case 0:
                    return ControlFlags.None;
                case 1:
                    return ControlFlags.DiscretionaryAclPresent;
            }

            throw new ArgumentException(
                $"Cannot create SecurityDescriptor: mailboxPermissions count should be from list [0,1,2], but {securityPrincipalsCount}",
                nameof(securityPrincipalsCount));
        }
    }
}
