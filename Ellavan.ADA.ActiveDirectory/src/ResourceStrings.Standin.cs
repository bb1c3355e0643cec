// Stand-in for the obfuscator's string decoder of Ellavan.ADA.ActiveDirectory (its class and encrypted
// resource are not in the tree): nothing is decoded here. GetString returns the key's number as 32
// zero-padded decimal digits (a negative key as its unsigned value), so that a hidden id parses as a
// GUID in "N" form and still reads as the key.
using System.Globalization;

internal static class ResourceStrings
{
    internal static string GetString(int id)
    {
        return unchecked((uint)id).ToString("D32", CultureInfo.InvariantCulture);
    }
}
