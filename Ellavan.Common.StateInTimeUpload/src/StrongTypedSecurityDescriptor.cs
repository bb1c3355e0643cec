/*
 * Builds a key from a security descriptor string and a type string. In place of the descriptor it
 * keeps a text form of the descriptor's SHA-1 digest, so equal descriptors give equal Sddl values.
 * All instances share one static SHA-1 provider, used under a lock. Sddl therefore returns the
 * digest text and never the descriptor that was passed in.
 */
using System.Security.Cryptography;
using System.Text;

namespace Ellavan.Common.StateInTimeUpload
{
    public struct StrongTypedSecurityDescriptor
    {
        private static SHA1CryptoServiceProvider _sha1Provider = new SHA1CryptoServiceProvider();

        private readonly string _sddl;

        private readonly string _type;

        public string Sddl
        {
            get { return _sddl; }
        }

        public string Type
        {
            get { return _type; }
        }

        public StrongTypedSecurityDescriptor(string sddl, string type)
        {
            // A null sddl throws here, from Encoding.GetBytes.
            byte[] sddlBytes = Encoding.UTF8.GetBytes(sddl);
            byte[] sddlHash;
            // The provider is static and shared, so the lock stops concurrent constructors from
            // hashing with it at the same moment.
            lock (_sha1Provider)
            {
                sddlHash = _sha1Provider.ComputeHash(sddlBytes);
            }

            _sddl = ByteArrayToString(sddlHash);

            _type = type;
        }

        private static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length / 2);
            for (int i = 0; i < ba.Length; i++)
            {
                // Each byte of the 20-byte SHA-1 digest is formatted with one of two resolved
                // format strings, chosen by whether the byte is above 15.
                hex.Append(ba[i] > 15 ? string.Format(ResourceStringLoader.ResolveString(-1135078522), ba[i]) : string.Format(ResourceStringLoader.ResolveString(-1135078509), ba[i]));
            }

            return hex.ToString();
        }
    }
}
