// Written from their callers (SignHelper, CertEnroller): the Windows CryptoAPI / CNG numbers the
// P/Invoke calls take (values of the Windows SDK headers wincrypt.h and ncrypt.h).
namespace Ellavan.Spa.Common.CertUtils.CNGApi
{
    /// <summary>Names of the hash algorithm a SHA-256 digest is signed with.</summary>
    public static class AlgorithmNames
    {
        /// <summary>
        /// Taken both as the OID name for RSACryptoServiceProvider.SignHash and as the BCrypt
        /// algorithm id of the PKCS#1 padding, so it names the digest's algorithm.
        /// </summary>
        public const string RsaEncryption = "SHA256";
    }

    /// <summary>Legacy CSP provider types (PROV_*).</summary>
    public enum ProviderType
    {
        Rsa_Full = 1,
        Rsa_FullAesProvider = 24
    }

    /// <summary>Flags of NCryptSetProperty.</summary>
    public enum NCryptPropsOptions : uint
    {
        Persist = 0x80000000
    }

    /// <summary>Flags of NCryptFinalizeKey.</summary>
    public enum NCryptFinalizeKeyFlags
    {
        /// <summary>No flag: finalizing gives the key the provider's default security descriptor.</summary>
        SetAcl = 0,
        Silent = 0x40
    }

    /// <summary>Flags of CRYPT_KEY_PROV_INFO for a CNG key.</summary>
    public enum CryptAcquireContextFlag
    {
        NCryptMachineKey = 0x20,
        Silent = 0x40
    }
}

namespace Ellavan.Spa.Common.CertUtils
{
    /// <summary>Provider type of a key: a CNG key storage provider has type 0, a legacy CSP its PROV_* number.</summary>
    public static class KeyStorageProviderType
    {
        public const int CNG = 0;
    }
}
