/*
 * Formats an LDAP property value may take, such as GUID, SID or SDDL.
 */
namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
{
    public enum LDAPPropertyTypes
    {
        Guid,
        Sid,
        SDDL,
        Octet,
        SimpleString,
        None
    }
}
