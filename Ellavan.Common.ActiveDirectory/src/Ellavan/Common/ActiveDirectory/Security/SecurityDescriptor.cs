/*
 * Reads one directory object's binary nTSecurityDescriptor over an existing LDAP connection and
 * parses it into a RawSecurityDescriptor. The two methods build the same base-scope searcher and
 * differ only in whether IncludeObjectSecurity or IncludeObjectAudit is set on it. Both return
 * null when no entry comes back or the entry lacks the attribute.
 */
using System;
using System.Linq;
using System.DirectoryServices.Protocols;
using System.Security.AccessControl;

namespace Ellavan.Common.ActiveDirectory.Security
{
    public static class SecurityDescriptor
    {
        public static RawSecurityDescriptor GetObjectSecurity(LdapConnection connection, string adObjectDn)
        {
            RawSecurityDescriptor objectSecurity = null;
            var searcher = new LdapDirectorySearcher(connection)
            {
                SearchRoot = adObjectDn,
                SearchScope = SearchScope.Base,
                Attributes = new[] { LdapSchemaAttribute.NTSecurityDescriptor },
                TombstoneSearch = false,
                IncludeObjectSecurity = true
            };

            // Entries is a non-generic collection, so OfType is needed before LINQ can be used; a
            // base-scope search yields at most the object named by adObjectDn.
            var result = searcher.SearchDirectory().Entries.OfType<SearchResultEntry>().FirstOrDefault();

            if (result != null)
            {
                if (result.Attributes.Contains(LdapSchemaAttribute.NTSecurityDescriptor))
                {
                    // GetValues(typeof(byte[])) hands the values back as byte arrays rather than
                    // strings; only the first value is parsed, starting at offset 0.
                    objectSecurity = new RawSecurityDescriptor((byte[])result.Attributes[LdapSchemaAttribute.NTSecurityDescriptor].GetValues(typeof(byte[]))[0], 0);
                }
            }

            return objectSecurity;
        }

        public static RawSecurityDescriptor GetObjectAudit(LdapConnection connection, string adObjectDn)
        {
            RawSecurityDescriptor objectSecurity = null;
            var searcher = new LdapDirectorySearcher(connection)
            {
                SearchRoot = adObjectDn,
                SearchScope = SearchScope.Base,
                Attributes = new[] { LdapSchemaAttribute.NTSecurityDescriptor },
                TombstoneSearch = false,
                IncludeObjectAudit = true
            };

            // Same lookup as GetObjectSecurity; only the flag set on the searcher differs.
            var result = searcher.SearchDirectory().Entries.OfType<SearchResultEntry>().FirstOrDefault();

            if (result != null)
            {
                if (result.Attributes.Contains(LdapSchemaAttribute.NTSecurityDescriptor))
                {
                    objectSecurity = new RawSecurityDescriptor((byte[])result.Attributes[LdapSchemaAttribute.NTSecurityDescriptor].GetValues(typeof(byte[]))[0], 0);
                }
            }

            return objectSecurity;
        }
    }
}
