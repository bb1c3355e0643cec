namespace Ellavan.Spa.Common.Sit.Deprecated
{
    /// <summary>
    /// Stand-in for the obfuscator's string decoder that the Deprecated files call (General.addStr):
    /// it decodes nothing and returns the encoded key as given. The hidden strings are not recreated.
    /// </summary>
    internal static class General
    {
        public static string addStr(string key) => key;
    }
}
