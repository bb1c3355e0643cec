/*
 * Manages certificates in one X509 store whose private keys live in CNG key containers of a single
 * key storage provider, and limits every name-based operation to containers whose names start with
 * a configured prefix. Each certificate's key provider data is read through KeyBlobExporter and
 * counts as "friendly" only when it is CNG, names the same provider and uses the same machine or
 * user scope as the store location. Lookups open the store without creating it and return copies
 * rebuilt from raw certificate bytes. AddSelfSignedCertificate enrolls through CertEnroller and
 * then writes the result into the store. The two cleanup methods delete prefixed CNG keys outside
 * an exclusion list and remove certificates that fail any key check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;


namespace Ellavan.Spa.Common.CertUtils
{
    public class CertKeeper
    {
        /// <summary>
        /// A store open that fails with this HRESULT is treated as an empty store, not as an error.
        /// </summary>
        private const int FileNotFoundHResult = -2147024894;
        /// <summary>
        /// Bit tested in the key provider flags to decide whether a certificate's key is in the
        /// machine key set.
        /// </summary>
        private const int MachineKeySetFlag = 0x20;

        private readonly CngProvider keyStorageProvider;
        private readonly ILogicalStoreInfo logicalStore;
        private readonly string validKeyContainerPrefix;

        /// <summary>
        /// Container names are compared ordinally and ignoring case in the sets and lookups below.
        /// </summary>
        private readonly IEqualityComparer<string> nameComparer = StringComparer.OrdinalIgnoreCase;

        public CertKeeper(CngProvider keyStorageProvider, ILogicalStoreInfo store, string validKeyContainerPrefix)
        {
            this.keyStorageProvider = keyStorageProvider;
            logicalStore = new LogicalStoreInfo(store);
            this.validKeyContainerPrefix = validKeyContainerPrefix;
        }

        public CngProvider KeyStorageProvider { get { return keyStorageProvider; } }
        public ILogicalStoreInfo LogicalStore { get { return logicalStore; } }
        /// <summary>
        /// This one value drives both the CNG open options and the machine-or-user check in
        /// IsKeyStorageInfoFriendly.
        /// </summary>
        public bool UseMachineStore { get { return LogicalStore.Location == StoreLocation.LocalMachine; } }
        public string ValidKeyContainerPrefix { get { return validKeyContainerPrefix; } }


        public IDictionary<X509Certificate2, IKeyStorageInfo> FindCertificateByKeyContainer(string keyContainerName)
        {
            // Throws ArgumentOutOfRangeException before the store is touched when the name lacks
            // the prefix.
            CheckKeyContainerName(keyContainerName);

            var retValue = new Dictionary<X509Certificate2, IKeyStorageInfo>(new IdentityComparer<X509Certificate2>());
            X509Store store = null;
            try
            {
                store = new X509Store(LogicalStore.Name, LogicalStore.Location);
                try
                {
                    // OpenExistingOnly keeps a lookup from creating the store, and IncludeArchived
                    // makes archived certificates part of the search.
                    store.Open(OpenFlags.OpenExistingOnly | OpenFlags.IncludeArchived);
                }
                catch (CryptographicException ex)
                {
                    if (Marshal.GetHRForException(ex) == FileNotFoundHResult)
                    {
                        return retValue;
                    }
                    else
                    {
                        throw;
                    }
                }
                foreach (X509Certificate2 certificate in store.Certificates)
                {
                    IKeyStorageInfo keyInfo;
                    // Each certificate must have readable key info, a friendly provider and the
                    // requested container name (ignoring case).
                    if (GetKeyStorageInfo(certificate, out keyInfo) && IsKeyStorageInfoFriendly(keyInfo) && StringComparer.OrdinalIgnoreCase.Equals(keyInfo.ContainerName, keyContainerName))
                    {
                        retValue.Add(GetCopy(certificate), keyInfo);
                    }
                }
                return retValue;
            }
            finally
            {
                // Runs on every exit, including the early return for a missing store and any
                // rethrown exception.
                if (store != null)
                {
                    store.Close();
                }
            }
        }


        private Boolean IsKeyStorageInfoFriendly(IKeyStorageInfo keyInfo)
        {
            if (keyInfo.KeyStorageProviderType != KeyStorageProviderType.CNG) return false;
            // Provider names are compared with ==, which is ordinal and case-sensitive.
            if (keyInfo.KeyStorageProviderName != KeyStorageProvider.Provider) return false;
            if (keyInfo.UseMachineStore != UseMachineStore) return false;
            return true;
        }

        private static X509Certificate2 GetCopy(X509Certificate certificate)
        {
            // The copy is rebuilt only from the encoded certificate bytes, so it is a separate
            // object from the one held by the store.
            return new X509Certificate2(certificate.GetRawCertData(), string.Empty);
        }

        private static Boolean GetKeyStorageInfo(X509Certificate certificate, out IKeyStorageInfo value)
        {
            value = null;
            KeyProviderInfo keyInfo;
            // When reading fails, value stays null and the caller treats the certificate as having
            // no usable key info.
            if (!KeyBlobExporter.TryReadKeyInfo(certificate.Handle, out keyInfo))
            {
                return false;
            }
            // Example: Flags 0x22 gives 0x22 & 0x20 = 0x20, which is above zero, so the key counts
            // as a machine key.
            value = new KeyStorageInfo(keyInfo.ProviderName, keyInfo.ProviderType, keyInfo.ContainerName, ((keyInfo.Flags & MachineKeySetFlag) > 0));

            return true;
        }

        public X509Certificate2 AddSelfSignedCertificate(ICertGenerationInfo ci, string keyContainerName, bool overwriteExisting)
        {
            CheckKeyContainerName(keyContainerName);

            var ks = new KeyStorageInfo(KeyStorageProvider.Provider, 0, keyContainerName, UseMachineStore);
            var enroller = new Enrollment.CertEnroller(ci, ks, true);
            var cert = enroller.AddSelfSignedCertificate(overwriteExisting);

            // The enrolled certificate goes into the configured store, and the caller receives a
            // separate copy.
            AddCertificateToStore(cert);
            return GetCopy(cert);
        }

        private void AddCertificateToStore(X509Certificate2 cert)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(LogicalStore.Name, LogicalStore.Location);
                // Without OpenExistingOnly, ReadWrite creates the store if it does not exist yet.
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }

        private Boolean KeyContainerNameStartsWith(string keyContainerName, string prefix)
        {
            // string.StartsWith(string) compares case-sensitively using the current culture; an
            // empty prefix accepts every name, and a null name throws NullReferenceException.
            return keyContainerName.StartsWith(prefix);
        }
        private Boolean ValidateKeyContainerName(string keyContainerName)
        {
            return KeyContainerNameStartsWith(keyContainerName, this.ValidKeyContainerPrefix);
        }

        private void CheckKeyContainerName(string keyContainerName)
        {
            if (!ValidateKeyContainerName(keyContainerName))
            {
                // The prefix is passed as the exception message, and the rejected name as the
                // actual value.
                throw new ArgumentOutOfRangeException("keyContainerName", keyContainerName, this.ValidKeyContainerPrefix);
            }
        }

        private Boolean KeyExists(string keyName, CngKeyOpenOptions options)
        {
            return CngKey.Exists(keyName, this.KeyStorageProvider, options);
        }

        private CngKeyOpenOptions GetCngKeyOpenOptions()
        {
            // Silent stops CNG from showing any UI, and MachineKey targets machine keys only when
            // the store is under LocalMachine.
            return this.UseMachineStore ? CngKeyOpenOptions.MachineKey | CngKeyOpenOptions.Silent : CngKeyOpenOptions.Silent;
        }

        public void RemovePrivateKeyByName(string keyContainerName)
        {
            CheckKeyContainerName(keyContainerName);

            // A missing key is a silent no-op instead of an error from CngKey.Open.
            if (!KeyExists(keyContainerName, GetCngKeyOpenOptions())) return;

            using (var key = CngKey.Open(keyContainerName, KeyStorageProvider, GetCngKeyOpenOptions()))
            {
                key.Delete();
            }
        }
        /// <summary>
        /// Deletes every prefixed key container of this provider and scope except the excluded
        /// names, which are matched ignoring case; a null excludeList throws.
        /// </summary>
        public void RemovePrivateKeyByName(IEnumerable<string> excludeList)
        {
            var exclHashset = new HashSet<string>(excludeList, nameComparer);
            foreach (ContainerInfo info in CngKeyEnumerator.EnumerateKeys(KeyStorageProvider, UseMachineStore))
            {
                if (!ValidateKeyContainerName(info.Container)) continue;
                if (!exclHashset.Contains(info.Container))
                {
                    // The single-name overload checks the prefix and existence again before
                    // deleting.
                    RemovePrivateKeyByName(info.Container);
                }
            }
        }

        /// <summary>
        /// Removes certificates with unreadable key info, an unfriendly provider, a container name
        /// without the prefix or a missing key. For containers shared by several certificates, it
        /// keeps only the first one met in enumeration order.
        /// </summary>
        public void RemoveOddCertificates()
        {
            X509Store store = null;
            try
            {
                store = new X509Store(LogicalStore.Name, LogicalStore.Location);
                try
                {
                    // If the store does not exist, there is nothing to remove, so the method
                    // returns quietly.
                    store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly | OpenFlags.IncludeArchived);
                }
                catch (CryptographicException ex)
                {
                    if (Marshal.GetHRForException(ex) == FileNotFoundHResult)
                    {
                        return;
                    }
                    else
                    {
                        throw;
                    }
                }


                var delCol = new X509Certificate2Collection();
                var keyusedHashset = new HashSet<string>(nameComparer);
                foreach (var certificate in store.Certificates)
                {
                    IKeyStorageInfo keyInfo;
                    if (!GetKeyStorageInfo(certificate, out keyInfo))
                    {
                        delCol.Add(certificate);
                        continue;
                    }
                    if (!IsKeyStorageInfoFriendly(keyInfo))
                    {
                        delCol.Add(certificate);
                        continue;
                    }

                    if (!ValidateKeyContainerName(keyInfo.ContainerName))
                    {
                        delCol.Add(certificate);
                        continue;
                    }
                    if (!KeyExists(keyInfo.ContainerName, GetCngKeyOpenOptions()))
                    {
                        delCol.Add(certificate);
                        continue;
                    }
                    // A later certificate bound to a container already claimed by an earlier one
                    // is dropped, so each container stays linked to at most one certificate.
                    if (keyusedHashset.Contains(keyInfo.ContainerName))
                    {
                        delCol.Add(certificate);
                        continue;
                    }
                    keyusedHashset.Add(keyInfo.ContainerName);


                }
                // Removal happens in one call after the loop so the store is not changed while it
                // is being enumerated.
                store.RemoveRange(delCol);

            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }

        }



        /// <summary>
        /// Unlike the instance lookup, this static search has no prefix, provider or scope filter:
        /// it keeps every serial match with readable key info. With validOnly set to false, invalid
        /// or expired certificates are included too.
        /// </summary>
        public static IDictionary<X509Certificate2, IKeyStorageInfo> FindCertificateBySerial(ILogicalStoreInfo logicalStore, string serial)
        {
            var retValue = new Dictionary<X509Certificate2, IKeyStorageInfo>(new IdentityComparer<X509Certificate2>());
            X509Store store = null;
            try
            {
                store = new X509Store(logicalStore.Name, logicalStore.Location);
                try
                {
                    store.Open(OpenFlags.OpenExistingOnly | OpenFlags.IncludeArchived);
                }
                catch (CryptographicException ex)
                {
                    if (Marshal.GetHRForException(ex) == FileNotFoundHResult)
                    {
                        return retValue;
                    }
                    else
                    {
                        throw;
                    }
                }
                foreach (X509Certificate2 certificate in store.Certificates.Find(X509FindType.FindBySerialNumber, serial, false))
                {
                    IKeyStorageInfo keyInfo;
                    if (GetKeyStorageInfo(certificate, out keyInfo))
                    {
                        retValue.Add(GetCopy(certificate), keyInfo);
                    }
                }
                return retValue;
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }


    }
}
