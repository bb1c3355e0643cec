/*
 * Looks up attributeSchema objects directly under the schema naming context over an LDAP
 * connection, by ldapDisplayName, by schemaIDGUID, or all of them. Each call builds a new searcher
 * and reads the RootDSE again, so nothing is cached. Each entry becomes a SchemaProperty through
 * SchemaEntryReader.ReadSchemaProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices.Protocols;
using Ellavan.Common.ActiveDirectory;

internal sealed class LdapSchemaPropertiesProvider : ISchemaPropertyLocator
{
    private LdapConnection _connection;

    public LdapSchemaPropertiesProvider(LdapConnection connection)
    {
        _connection = connection;
    }

    #region ISchemaPropertyLocator Members

    public SchemaProperty FindSchemaProperty(string propertyName)
    {
        // The name is escaped, so "a*" matches only a property literally named "a*" rather than
        // every name starting with "a".
        string filter = "(&(objectClass=attributeSchema)(ldapDisplayName=" + EscapeFilterValue(propertyName) + "))";
        return GetProperties(filter).FirstOrDefault();
    }

    public SchemaProperty FindSchemaProperty(Guid schemaIdGuid)
    {
        string filter = "(&(objectClass=attributeSchema)(schemaIDGUID=" + DirectorySearcherHelper.CreateGuidFilter(schemaIdGuid) + "))";
        return GetProperties(filter).FirstOrDefault();
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<SchemaProperty> GetAllSchemaProperties()
    {
        // Requiring ldapDisplayName=* limits the result to attribute entries that have a display
        // name.
        var properties = GetProperties("(&(objectClass=attributeSchema)(ldapDisplayName=*))").ToList();
        return new System.Collections.ObjectModel.ReadOnlyCollection<SchemaProperty>(properties);
    }

    #endregion

    /// <summary>
    /// Unlike the class provider, callers pass the complete filter, including its objectClass
    /// clause. No attribute list is set here.
    /// </summary>
    private IEnumerable<SchemaProperty> GetProperties(string filter)
    {
        LdapDirectorySearcher searcher = new LdapDirectorySearcher(_connection);
        searcher.SearchRoot = new RootDse(_connection).SchemaNamingContext;
        searcher.SearchScope = SearchScope.OneLevel;
        searcher.Filter = filter;
        searcher.TombstoneSearch = false;
        // SearchDirectory runs immediately. Conversion to SchemaProperty is deferred until the
        // sequence is enumerated.
        return searcher.SearchDirectory().Entries.Cast<SearchResultEntry>().Select(SchemaEntryReader.ReadSchemaProperty);
    }

    /// <summary>
    /// Same escaping as in the class provider: backslash, asterisk, parentheses and NUL become
    /// backslash-hex sequences.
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
