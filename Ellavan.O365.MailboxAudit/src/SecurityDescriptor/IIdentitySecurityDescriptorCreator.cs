/*
 * Contract that turns an identity string into a security descriptor.
 */
namespace Ellavan.O365.MailboxAudit.SecurityDescriptor
{
    using System.Security.AccessControl;

    public interface IIdentitySecurityDescriptorCreator
    {
        GenericSecurityDescriptor Create(string identity);
    }
}
