/*
 * Reads a multivalued LDAP attribute in windows of 1000 values. FetchRangedAttribute searches the
 * entry with base scope, requesting one window per pass, and appends each window's values to the
 * attribute already in the caller's SearchResultEntry. GetBaseAttributeName strips the part after
 * ';' so that returned names can be matched by prefix.
 */
using System;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text.RegularExpressions;
using Ellavan.Common.ActiveDirectory;

internal sealed class LdapHelper
{
    private static readonly char[] Separators = new char[] { ';' };
    private static readonly Regex AttributePattern = new Regex(EncryptedStringCache.GetString(73456535), RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Rejects a name containing either of two substrings, then accepts it only if it matches
    /// AttributePattern, which is compiled once and ignores case.
    /// </summary>
    internal static bool IsValidFilter(string attributeName)
    {
        if (attributeName.Contains(EncryptedStringCache.GetString(73456629)) || attributeName.Contains(EncryptedStringCache.GetString(73456614)))
            return false;

        return AttributePattern.IsMatch(attributeName);
    }

    private static string GetBaseAttributeName(string attributeName)
    {
        // Names that fail the check come back unchanged; the rest keep only the text before the
        // first ';', or the whole name if there is none.
        if (!IsValidFilter(attributeName))
            return attributeName;

        return attributeName.Split(Separators).First();
    }

    internal static void FetchRangedAttribute(LdapConnection ldapConnection, SearchResultEntry searchResult, string attributeName)
    {
        // Windows are inclusive and 1000 wide: 0–999, then 1000–1999, and so on.
        var rangeStart = 0U;
        var rangeEnd = rangeStart + 999;
        var asterisk = false;

        var baseAttribute = GetBaseAttributeName(attributeName);

        var directoryEntry = new LdapDirectorySearcher(ldapConnection)
        {
            SearchRoot = searchResult.DistinguishedName,
            Filter = DirectorySearcherHelper.CreateGeneralFilter(),
            SearchScope = SearchScope.Base,
            AttributeRangeRetrieval = false
        };

        bool done = false;

        do
        {
            string attr;

            // Bounded ranges are requested until a search returns no ranged values or the server
            // labels a page open-ended; after no values, one open-ended request ends the loop.
            if (!asterisk)
                attr = string.Format(EncryptedStringCache.GetString(73456445), baseAttribute, rangeStart, rangeEnd);
            else
                attr = string.Format(EncryptedStringCache.GetString(73456599), baseAttribute, rangeStart);

            directoryEntry.Attributes = new string[] { attr };

            var response = directoryEntry.SearchDirectory();

            if (response.Entries.Any())
            {
                var entry = response.Entries.First();
                // Matches on the base name plus ';' ignoring case, so any range label the server
                // chose is accepted.
                var returned = entry.Attributes.AttributeNames.Cast<string>()
                    .FirstOrDefault(n => n.StartsWith(baseAttribute + Separators[0], StringComparison.OrdinalIgnoreCase));

                // The returned ranged attribute is used whatever its label; a label differing from
                // the requested one marks the final page.
                if (returned != null && entry.Attributes[returned].Count > 0)
                {
                    var values = new object[entry.Attributes[returned].Count];
                    entry.Attributes[returned].CopyTo(values, 0);
                    // Appends to the attribute keyed by attributeName in the caller's result, so
                    // that attribute must already exist there; pages are appended in request
                    // order.
                    searchResult.Attributes[attributeName].AddRange(values);

                    if (!string.Equals(returned, attr, StringComparison.OrdinalIgnoreCase))
                        done = true;
                }

                if (asterisk)
                    done = true;
                else if (returned == null)
                    asterisk = true;
            }
            else
                asterisk = true;

            if (!asterisk)
            {
                // The window advances only while bounded requests continue, so after the switch to
                // open-ended, rangeStart keeps the start of the last bounded window.
                rangeStart = rangeEnd + 1;
                rangeEnd = rangeStart + 999;
            }
        }
        while (!done);

        // Only the attribute's Name changes; the collection still keys it by attributeName.
        searchResult.Attributes[attributeName].Name = baseAttribute;
    }
}
