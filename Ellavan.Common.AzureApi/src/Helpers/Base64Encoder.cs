// Added: written from its caller (JwtHelper); base64url encoding as JWT (RFC 7515) requires.
using System;

namespace Ellavan.Common.AzureApi.CloudAuthentification
{
    public static class Base64Encoder
    {
        public static string Encode(byte[] content)
        {
            return Convert.ToBase64String(content).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
