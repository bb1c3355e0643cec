/*
 * Computes SHA-1 digests of bytes or of ASCII-encoded strings, and the string forms return
 * lowercase hex. Instance methods reuse the object's one provider, while the static methods create
 * a provider per call.
 */
using System.Security.Cryptography;
using System.Text;

namespace Ellavan.Common.Services.Security
{
    public class Hash
    {
        private SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();

        public byte[] SHA1(byte[] value)
        {
            if (value == null) return null;
            return sha1.ComputeHash(value);
        }

        public string SHA1(string value)
        {
            // Non-ASCII characters encode as '?' and so hash alike, and a null string throws here
            // instead of returning null.
            var hash = SHA1(Encoding.ASCII.GetBytes(value));
            var sb = new StringBuilder();
            // Two hex digits per byte turn the 20-byte digest into 40 characters.
            foreach (var b in hash)
                sb.Append(b.ToString("X2").ToLower());
            return sb.ToString();
        }

        public static byte[] CreateSHA1Hash(byte[] value)
        {
            var sha1 = new SHA1CryptoServiceProvider();
            if (value == null) return null;
            return sha1.ComputeHash(value);
        }

        public static string CreateSHA1Hash(string value)
        {
            var hash = CreateSHA1Hash(Encoding.ASCII.GetBytes(value));
            var sb = new StringBuilder();
            foreach (var b in hash)
                sb.Append(b.ToString("X2").ToLower());
            return sb.ToString();
        }
    }
}
