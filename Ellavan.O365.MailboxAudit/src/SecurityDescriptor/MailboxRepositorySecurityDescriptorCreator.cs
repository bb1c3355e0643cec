/*
 * Builds a security descriptor for an identity. It fetches the identity's permissions from the
 * repository and passes them to the injected permission-based creator. A null result from the
 * repository becomes a creation exception and is not passed on.
 */
namespace Ellavan.O365.MailboxAudit.SecurityDescriptor
{
    using System.Security.AccessControl;
    using Ellavan.O365.MailboxPermissions.Repository;
    using Ellavan.O365.MailboxAudit.SecurityDescriptor.Exceptions;

    public class MailboxRepositorySecurityDescriptorCreator : IIdentitySecurityDescriptorCreator
    {
        private readonly IMailboxPermissionRepository permissionRepository;
        private readonly IMailboxPermissionSecurityDescriptorCreator securityDescriptorCreator;

        public MailboxRepositorySecurityDescriptorCreator(
            IMailboxPermissionRepository repository, 
            IMailboxPermissionSecurityDescriptorCreator securityDescriptorCreator)
        {
            this.permissionRepository = repository;
            this.securityDescriptorCreator = securityDescriptorCreator;
        }

        public GenericSecurityDescriptor Create(string identity)
        {
            var permissions = this.permissionRepository.GetPermissions(identity);

            // An empty collection passes this check and goes on to the creator.
            if (permissions == null)
            {
                throw new MailboxSecurityDescriptorCreationException("Permission repository returns an invalid value");
            }

            return this.securityDescriptorCreator.Create(permissions);
        }
    }
}
