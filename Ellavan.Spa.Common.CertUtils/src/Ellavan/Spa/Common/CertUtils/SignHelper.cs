/*
 * Signs a message with RSA over its SHA-256 hash, using a key described by IKeyStorageInfo or
 * supplied directly. Sign picks the path from the provider type: non-zero goes through the
 * CryptoAPI provider in SignV1, and zero opens a CNG key by container name in SignKsp. Every CNG
 * path ends in SignMessage, which calls NCryptSignHash with PKCS#1 padding. Keys can also come as
 * an open CngKey or as a GenericPrivateBlob, such as the one CertEnroller exports.
 */
namespace Ellavan.Spa.Common.CertUtils
{
    using Microsoft.Win32.SafeHandles;
    using Ellavan.Spa.Common.CertUtils.CNGApi;
    using Ellavan.Spa.Common.CertUtils.Enrollment;
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Permissions;

    public class SignHelper
    {
        private readonly IKeyStorageInfo keyStorageInfo;

        public SignHelper(X509Certificate2 cert, IKeyStorageInfo key)
        {
            this.keyStorageInfo = new KeyStorageInfo(key.KeyStorageProviderName, key.KeyStorageProviderType, key.ContainerName, key.UseMachineStore);
        }

        public IKeyStorageInfo KeyStorageInfo
        {
            get
            {
                return this.keyStorageInfo;
            }
        }

        /// <summary>
        /// This is the CryptoAPI path. It hashes with SHA-256 and opens the existing container with
        /// UseExistingKey and NoPrompt, so a missing container is not created and no UI is shown.
        /// It then signs the hash and disposes the provider object even when signing throws.
        /// </summary>
        private byte[] SignV1(byte[] message)
        {
            byte[] hashedMessage = null;
            using (var hasher = new SHA256CryptoServiceProvider())
            {
                hashedMessage = hasher.ComputeHash(message, 0, message.Length);
            }

            var provParams = new CspParameters(
                    this.KeyStorageInfo.KeyStorageProviderType,
                    this.KeyStorageInfo.KeyStorageProviderName,
                    this.KeyStorageInfo.ContainerName)
            {
                Flags = CspProviderFlags.UseExistingKey | CspProviderFlags.NoPrompt,
            };

            if (this.KeyStorageInfo.UseMachineStore)
            {
                provParams.Flags |= CspProviderFlags.UseMachineKeyStore;
            }

            // Key number 2 selects the container's signature key pair (AT_SIGNATURE) rather than
            // the exchange key.
            provParams.KeyNumber = 2;

            // For a software container of either full RSA provider type, the type is switched to
            // 24 and the name cleared. The default provider for that type is then opened instead
            // of the named one.
            if (this.IsHsmProviderOrSmartCard(provParams, out int provType))
            {
                provParams.ProviderType = provType;

                provParams.ProviderName = null;
            }

            var rsa = new RSACryptoServiceProvider(provParams);
            byte[] retVal;
            try
            {
                retVal = rsa.SignHash(hashedMessage, new Oid(AlgorithmNames.RsaEncryption).Value);
            }
            finally
            {
                rsa.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Returns false with the original type for hardware devices and for other provider types.
        /// Only software containers of type Rsa_Full or Rsa_FullAesProvider yield true, with
        /// detectedProviderType set to 24.
        /// </summary>
        private bool IsHsmProviderOrSmartCard(CspParameters csp, out int detectedProviderType)
        {
            const int ProvRsaAes = 24;
            detectedProviderType = csp.ProviderType;
            if (new CspKeyContainerInfo(csp).HardwareDevice)
            {
                return false;
            }

            if (csp.ProviderType == (int)ProviderType.Rsa_Full ||
                csp.ProviderType == (int)ProviderType.Rsa_FullAesProvider)
            {
                detectedProviderType = ProvRsaAes;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Provider type 0 means a CNG key storage provider; any other value is treated as a
        /// CryptoAPI provider type.
        /// </summary>
        public byte[] Sign(byte[] message)
        {
            if (this.KeyStorageInfo.KeyStorageProviderType != 0)
            {
                // CSP legacy is with this
                return this.SignV1(message);
            }

            return this.SignKsp(message);
        }

        /// <summary>
        /// Opens the existing named key without UI, in machine scope when UseMachineStore is set.
        /// It then checks key container sign permission and signs, and disposes the opened key
        /// afterwards.
        /// </summary>
        public byte[] SignKsp(byte[] message)
        {
            var openOptions = CngKeyOpenOptions.Silent;
            if (this.KeyStorageInfo.UseMachineStore)
            {
                openOptions |= CngKeyOpenOptions.MachineKey;
            }

            var cngProvider = new CngProvider(this.KeyStorageInfo.KeyStorageProviderName);

            using (var key = CngKey.Open(this.KeyStorageInfo.ContainerName, cngProvider, openOptions))
            {
                DemandCngSignPermission(key, KeyContainerPermissionFlags.Sign);
                return SignKsp(message, key);
            }
        }

        /// <summary>
        /// Hashes the whole message with SHA-256 and signs the 32-byte digest through the key's
        /// NCrypt handle.
        /// </summary>
        public static byte[] SignKsp(byte[] message, CngKey key)
        {
            byte[] hashedMessage;
            using (var hasher = new SHA256CryptoServiceProvider())
            {
                hashedMessage = hasher.ComputeHash(message, 0, message.Length);
            }

            return SignMessage(key.Handle, hashedMessage, AlgorithmNames.RsaEncryption);
        }

        /// <summary>
        /// Imports a GenericPrivateBlob, such as the one from AddNonPersistedSelfSignedCertificate,
        /// as a temporary key that is disposed after one signature.
        /// </summary>
        public static byte[] SignKsp(byte[] message, byte[] keyBlob)
        {
            byte[] retval;
            using (var key = CngKey.Import(keyBlob, CngKeyBlobFormat.GenericPrivateBlob))
            {
                retval = SignKsp(message, key);
            }

            return retval;
        }

        /// <summary>
        /// Calls NCryptSignHash twice. The first call, with a null buffer and length 0, returns
        /// only the needed signature size; the second fills a buffer of that size. The array is
        /// then resized to the length actually written, so a 2048-bit RSA key gives 256 bytes.
        /// </summary>
        private static byte[] SignMessage(SafeNCryptKeyHandle key, byte[] hashedMessage, string alg)
        {
            int length = 0;
            byte[] buffer = null;
            var flags = BcryptPaddingMode.Pkcs1;
            var paddingInfo = default(PaddingInfo);
            // For PKCS#1 padding this names the hash algorithm the digest came from.
            paddingInfo.AlgorithmId = alg;

            var errorCode = NativeCng.NCryptSignHash(
                                                                key,
                                                                ref paddingInfo,
                                                                hashedMessage,
                                                                hashedMessage.Length,
                                                                buffer,
                                                                length,
                                                                out length,
                                                                (int)flags);
            if (errorCode != 0)
            {
                throw new CryptographicException(errorCode);
            }

            buffer = new byte[length];
            errorCode = NativeCng.NCryptSignHash(
                                                            key,
                                                            ref paddingInfo,
                                                            hashedMessage,
                                                            hashedMessage.Length,
                                                            buffer,
                                                            length,
                                                            out length,
                                                            (int)flags);
            if (errorCode != 0)
            {
                throw new CryptographicException(errorCode);
            }

            Array.Resize(ref buffer, length);
            return buffer;
        }

        /// <summary>
        /// Demands a KeyContainerPermission with one entry for the key's name and provider and the
        /// given access. Demand throws a SecurityException when callers lack it.
        /// </summary>
        private static void DemandCngSignPermission(CngKey key, KeyContainerPermissionFlags access)
        {
            var ace = new KeyContainerPermissionAccessEntry(key.KeyName, access);

            ace.ProviderName = key.Provider.Provider;

            var permission = new KeyContainerPermission(PermissionState.None)
                             {
                                 AccessEntries = {
                                                     ace
                                                 }
                             };
            permission.Demand();
        }
    }
}
