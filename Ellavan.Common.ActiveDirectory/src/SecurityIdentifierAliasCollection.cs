/*
 * Maps alias names to security identifier aliases with case-insensitive ordinal matching.
 * Dictionary.Add throws when an alias differing only in case is already present. The indexer
 * returns null for an unknown alias instead of throwing.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.ActiveDirectory.Security;

//
// This collection contains alias collections
//
internal sealed class SecurityIdentifierAliasCollection
{
    private readonly Dictionary<string, SecurityIdentifierAlias> aliasSids = new Dictionary<string, SecurityIdentifierAlias>(StringComparer.OrdinalIgnoreCase);

    public SecurityIdentifierAliasCollection()
    {
    }

    internal void Add(SecurityIdentifierAlias aliasSid)
    {
        aliasSids.Add(aliasSid.Alias, aliasSid);
    }

    internal SecurityIdentifierAlias this[string index]
    {
        get
        {
            // A null index reaches TryGetValue, which throws ArgumentNullException.
            return aliasSids.TryGetValue(index, out var sia) ? sia : null;
        }
    }

    // SecurityIdentifierAliasManager walks the collection with foreach.
    public IEnumerator<SecurityIdentifierAlias> GetEnumerator()
    {
        // Exposing a public GetEnumerator is enough for foreach, even though the class implements
        // no enumerable interface.
        return GetAliases();
    }

    public IEnumerator<SecurityIdentifierAlias> GetAliases()
    {
        return aliasSids.Values.GetEnumerator();
    }
}
