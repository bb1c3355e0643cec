// Stand-in for the product's TripleDesHelper, missing from the tree and written from its caller
// (ArgumentParser, "-c" and "-p"). The Triple DES key that the launcher encrypts these arguments
// with is not in the tree, so this decrypts nothing: it only reads the Base64 carrier as UTF-8 text.
using System;
using System.Text;

internal static class TripleDesHelper
{
    /// <summary>
    /// Text that is not Base64 throws FormatException, which the caller lets propagate.
    /// </summary>
    public static string DecryptBase64ToString(string text)
    {
        var bytes = Convert.FromBase64String(text);
        return Encoding.UTF8.GetString(bytes);
    }
}
