// Stand-in for the hidden-string decoder EncodedStrings.DecodeString(int) (src/EncodedStrings.cs,
// kept out: its encrypted resource is not in the tree). It decodes nothing: it returns the key's
// number as text.
internal static class EncodedStrings
{
    internal static string DecodeString(int id)
    {
        return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
