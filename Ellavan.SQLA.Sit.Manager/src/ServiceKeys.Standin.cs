// Stand-in for the manager's hidden-string table ServiceKeys (its callers read it as ServiceKeys.Get
// and ServiceKeys.ef). It decodes nothing: it returns the key's number as text, so the names, formats
// and messages behind the keys stay hidden.
using System.Globalization;

internal static class ServiceKeys
{
    public static string Get(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }

    public static string ef(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
