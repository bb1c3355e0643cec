/*
 * Element kinds an LDAP value array can hold: byte, string or int.
 */
namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
{
    public enum ArrayTypes
    {
        Byte,
        String,
        Int
    }
}
