/*
 * Looks up classSchema objects directly under the schema naming context over an LDAP connection,
 * either by ldapDisplayName, by schemaIDGUID, or all at once. Each call runs a new search and
 * reads the RootDSE again, with nothing cached here. Each result entry becomes a SchemaClass
 * through SchemaEntryReader.ReadSchemaClass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.DirectoryServices.Protocols;
using Ellavan.Common.ActiveDirectory;

internal sealed class LdapSchemaClassesProvider : ISchemaClassesProvider
{
    private LdapConnection _connection;

    public LdapSchemaClassesProvider(LdapConnection connection)
    {
        _connection = connection;
    }

    #region ISchemaClassesProvider Members

    public SchemaClass FindClass(string className)
    {
        // Escaping stops a name such as "a*" from acting as a wildcard: the filter becomes
        // "(ldapDisplayName=a\2a)".
        string filter = "(ldapDisplayName=" + EscapeFilterValue(className) + ")";
        return GetClasses(filter).FirstOrDefault();
    }

    public SchemaClass FindClass(Guid schemaIdGuid)
    {
        string filter = "(schemaIDGUID=" + DirectorySearcherHelper.CreateGuidFilter(schemaIdGuid) + ")";
        return GetClasses(filter).FirstOrDefault();
    }

    public ReadOnlyCollection<SchemaClass> FindAllClasses()
    {
        // The presence filter matches every class that has an ldapDisplayName.
        var classes = GetClasses("(ldapDisplayName=*)").ToList();
        return new ReadOnlyCollection<SchemaClass>(classes);
    }

    #endregion

    private IEnumerable<SchemaClass> GetClasses(string filter)
    {
        LdapDirectorySearcher searcher = new LdapDirectorySearcher(_connection);
        searcher.SearchRoot = new RootDse(_connection).SchemaNamingContext;
        // Only direct children of the schema naming context are searched.
        searcher.SearchScope = SearchScope.OneLevel;
        searcher.Filter = "(&(objectClass=classSchema)" + filter + ")";
        searcher.TombstoneSearch = false;
        // Only these three attributes are requested, so ReadSchemaClass receives no others.
        searcher.Attributes = new[] { "ldapDisplayName", "schemaIDGUID", "governsID" };
        // The search runs when this method is called, but Select converts entries lazily, so
        // FirstOrDefault converts only the first match.
        return searcher.SearchDirectory().Entries.Cast<SearchResultEntry>().Select(SchemaEntryReader.ReadSchemaClass);
    }

    /// <summary>
    /// Replaces LDAP filter special characters with a backslash and two hex digits, so "(x)"
    /// becomes "\28x\29". Null or empty input is returned unchanged.
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        var builder = new StringBuilder();
        foreach (char c in value)
        {
            switch (c)
            {
                case '\\': builder.Append("\\5c"); break;
                case '*': builder.Append("\\2a"); break;
                case '(': builder.Append("\\28"); break;
                case ')': builder.Append("\\29"); break;
                case '\0': builder.Append("\\00"); break;
                default: builder.Append(c); break;
            }
        }
        return builder.ToString();
    }
}
