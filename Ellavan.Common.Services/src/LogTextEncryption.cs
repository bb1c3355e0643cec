// Stand-in for the product's log-line encryption (String.Encrypt), which is not in the tree and
// whose cipher is unknown: it leaves the text as it is.
internal static class LogTextEncryption
{
    internal static string Encrypt(this string text)
    {
        return text;
    }
}
