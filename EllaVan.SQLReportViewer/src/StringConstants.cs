/// <summary>
/// Exposes one string, LookupKey, set once by the static constructor.
/// </summary>
internal static class StringConstants {
    
    public static readonly string LookupKey;

    static StringConstants() {
        LookupKey = StringDecoder.LookupString(-310020425);
    }
}
