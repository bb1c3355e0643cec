// Stand-in for the product's TenantKeys, missing from the tree and written from its caller
// (AzureUserQuery.FindUniqueUser). The XOR key is not in the tree, so no XOR is applied: the text
// is only written as Base64 of its UTF-8 bytes.
using System;
using System.Text;

internal static class TenantKeys
{
    public static string XorBase64Encode(string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        return Convert.ToBase64String(bytes);
    }
}
