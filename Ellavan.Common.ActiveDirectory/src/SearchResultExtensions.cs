/*
 * Accessors that tolerate a missing attribute on directory search results, covering both the
 * System.DirectoryServices SearchResult and the Protocols SearchResultEntry.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Linq;

internal static class SearchResultExtensions
{
    internal static ResultPropertyValueCollection GetPropertyValues(this SearchResult searchResult, string attributeName)
    {
        if (searchResult.Properties.Contains(attributeName))
        {
            return searchResult.Properties[attributeName];
        }
        // A missing property yields null, not an empty collection, unlike GetAttributeValues
        // below.
        return null;
    }

    internal static object[] GetAttributeValues(this SearchResultEntry searchResultEntry,
        string attributeName, Type type)
    {
        if (!searchResultEntry.Attributes.Contains(attributeName))
        {
            return new object[0];
        }
        return searchResultEntry.Attributes[attributeName].GetValues(type);
    }

    internal static object GetAttributeValueOrDefault(this SearchResultEntry searchResultEntry,
        string attributeName, Type type, object defaultValue)
    {
        if (!searchResultEntry.Attributes.Contains(attributeName))
        {
            return defaultValue;
        }
        // First throws if the attribute is present but holds no values. The default applies only
        // when the attribute is absent.
        return searchResultEntry.Attributes[attributeName].GetValues(type).First();
    }
}
