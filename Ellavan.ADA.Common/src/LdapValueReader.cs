/*
 * Base for readers turning the raw LDAP values of one property into strings, and reporting their
 * array type.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;

internal abstract class LdapValueReader
{
    public abstract List<string> ReadValues(object[] values, string propertyName);

    public abstract ArrayTypes GetArrayType();
}
