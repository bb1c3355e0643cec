/*
 * Naming contexts an LDAP search can start from: domain, schema or configuration.
 */
namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
{
    public enum LdapSearchRoots
    {
        Domain,
        Schema,
        Configuration
    }
}
