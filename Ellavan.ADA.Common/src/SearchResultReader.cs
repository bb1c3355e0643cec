/*
 * Reads single values from a directory SearchResult, returning whether the property was present
 * with at least one value.
 */
using System.DirectoryServices;

internal sealed class SearchResultReader
{
    public static bool TryGetProperty(SearchResult e, string name, out object value)
    {
        if (e.Properties.Contains(name))
        {
            ResultPropertyValueCollection collection = e.Properties[name];
            if (collection != null)
            {
                if (collection.Count >= 1)
                {
                    // Only the first value is returned; any further values of a multi-valued
                    // property are ignored.
                    value = collection[0];
                    return true;
                }
            }
        }
        value = null;
        return false;
    }
    public static bool TryGetString(SearchResult e, string name, out string value)
    {
        object val;
        bool retVal = TryGetProperty(e, name, out val);
        // A present value that is not a string makes the cast throw InvalidCastException; a
        // missing one gives null.
        value = (string)val;
        return retVal;
    }
    public static bool TryGetBool(SearchResult e, string name, out bool value)
    {
        object val;
        bool retVal = TryGetProperty(e, name, out val);
        // A missing property yields false both as the value and as the return value.
        value = val != null && (bool)val;
        return retVal;
    }
}
