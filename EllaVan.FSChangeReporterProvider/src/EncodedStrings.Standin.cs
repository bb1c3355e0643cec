// Stand-in for the hidden-string decoder EncodedStrings.DecodeString(int) (src/EncodedStrings.cs,
// kept out: its encrypted resource is not in the tree). It decodes nothing: it returns the key's
// number as 32 zero-padded decimal digits (a negative key as its unsigned value), so that a hidden id
// parses as a GUID in "N" form and still reads as the key. Also compiled into
// EllaVan.ChangeReporterProviderInterfaces for ManagedObjectGUID.
internal static class EncodedStrings
{
    internal static string DecodeString(int id)
    {
        return unchecked((uint)id).ToString("D32", System.Globalization.CultureInfo.InvariantCulture);
    }
}
