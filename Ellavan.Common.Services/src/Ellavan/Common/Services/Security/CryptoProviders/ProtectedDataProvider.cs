/*
 * Encrypts and decrypts byte arrays through the Windows data protection API with the entropy and
 * scope fixed at construction; Decrypt recovers data only when given the same entropy that Encrypt
 * used.
 */
using System.Security.Cryptography;
using Ellavan.Common.Services.CryptoProviders;

namespace Ellavan.Common.Services.Security.CryptoProviders
{
    public class ProtectedDataProvider: ICryptoProvider
    {
        private readonly byte[] entropy;
        private readonly ProtectionScope scope;

        public ProtectedDataProvider(byte[] entropy, ProtectionScope scope)
        {
            this.entropy = entropy;
            this.scope = scope;
        }

        public byte[] Encrypt(byte[] data)
        {
            // The scope enum is converted to DataProtectionScope on each call, for both Encrypt
            // and Decrypt.
            return ProtectedData.Protect(data, entropy, ProtectionScopeConverter.ToDataProtectionScope(scope));
        }

        public byte[] Decrypt(byte[] data)
        {
            return ProtectedData.Unprotect(data, entropy, ProtectionScopeConverter.ToDataProtectionScope(scope));
        }
    }
}
