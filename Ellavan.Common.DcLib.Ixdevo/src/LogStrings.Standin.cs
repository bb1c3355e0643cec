using System.Globalization;

/// <summary>
/// Stand-in for the obfuscator's string decoder, which is not in the tree. It decodes nothing:
/// Get and ik return the key's number as text. The hidden strings (the store's SQL, parameter and
/// resource names) are not recreated.
/// </summary>
internal static class LogStrings
{
    public static string Get(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }

    public static string ik(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
