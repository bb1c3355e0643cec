/*
 * LDAP connection state: opened, closed, or undefined.
 */
namespace Ellavan.ADA.Common
{
    public enum LDAPConnectionState
    {
        Opened,
        Closed,
        Undefined
    }
}
