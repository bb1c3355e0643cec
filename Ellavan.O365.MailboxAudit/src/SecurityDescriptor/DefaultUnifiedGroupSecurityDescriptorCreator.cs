/*
 * Gives unified groups one fixed security descriptor whatever permissions or identity are passed
 * in. The descriptor is built once in the static constructor. It has Self as both owner and group,
 * and a DACL with one container-inherit, access-allowed ACE for Self.
 */
using Ellavan.O365.MailboxPermissions.Models;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Ellavan.O365.MailboxAudit.SecurityDescriptor
{
    internal class DefaultUnifiedGroupSecurityDescriptorCreator : IMailboxPermissionSecurityDescriptorCreator, IIdentitySecurityDescriptorCreator
    {
        private static readonly RawSecurityDescriptor unifiedGroupPermissionSecurityDescriptor;

        static DefaultUnifiedGroupSecurityDescriptorCreator()
        {
            unifiedGroupPermissionSecurityDescriptor = new RawSecurityDescriptor(ControlFlags.DiscretionaryAclPresent, new SecurityIdentifier(WellKnownSidType.SelfSid, null), new SecurityIdentifier(WellKnownSidType.SelfSid, null), null, new RawAcl(2, 0));
            // The ACE goes at index 0 of an empty revision-2 ACL, so it is the only entry, and its
            // access mask is used exactly as given.
            unifiedGroupPermissionSecurityDescriptor.DiscretionaryAcl.InsertAce(0, new CommonAce(AceFlags.ContainerInherit, AceQualifier.AccessAllowed, 131073, new SecurityIdentifier(WellKnownSidType.SelfSid, null), false, new byte[0]));
        }

        public GenericSecurityDescriptor Create(IEnumerable<MailboxPermission> permissions)
		{
            // Every caller gets the same instance, so a change made through it is seen by all
            // later callers.
            return unifiedGroupPermissionSecurityDescriptor;
		}

        public GenericSecurityDescriptor Create(string identity)
        {
            return unifiedGroupPermissionSecurityDescriptor;
        }
    }
}
