/*
 * Creates an RSA signing key through CNG and a self-signed X.509 certificate over it. The public
 * methods first make a key with CreateCngKey, then pass its raw NCrypt handle to GetCertificate.
 * GetCertificate encodes the subject as CN=..., converts the validity dates to SYSTEMTIME and
 * calls CertCreateSelfSignCertificate. Only provider type 0 is accepted, and a null ContainerName
 * chooses an exportable ephemeral key over a named persisted one.
 */
namespace Ellavan.Spa.Common.CertUtils.Enrollment
{
    using Microsoft.Win32.SafeHandles;
    using Ellavan.Spa.Common.CertUtils.CNGApi;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Permissions;
    using System.Text;

    public class CertEnroller
    {
        private readonly ICertGenerationInfo certGenerationInfo;
        /// <summary>
        /// Holds a fresh KeyStorageInfo built from the caller's values in the constructor. silent
        /// adds the silent flag to the provider info given to the certificate call.
        /// </summary>
        private readonly IKeyStorageInfo keyStorageInfo;
        private readonly bool silent;

        /// <summary>
        /// Rejects any non-zero provider type with ArgumentOutOfRangeException before storing
        /// anything, so every later method can assume the CNG key storage path.
        /// </summary>
        public CertEnroller(ICertGenerationInfo ci, IKeyStorageInfo ki, bool silent)
        {
            if (ki.KeyStorageProviderType != 0)
            {
                throw new ArgumentOutOfRangeException("Microsoft Software Key Storage Provider is supported only, but you provided otherone", ki.KeyStorageProviderType, ki.KeyStorageProviderName);
            }

            this.keyStorageInfo = new KeyStorageInfo(ki.KeyStorageProviderName, ki.KeyStorageProviderType, ki.ContainerName, ki.UseMachineStore);
            this.certGenerationInfo = new CertGenerationInfo(ci);
            this.silent = silent;
        }

        public ICertGenerationInfo CertGenerationInfo
        {
            get
            {
                return this.certGenerationInfo;
            }
        }

        public IKeyStorageInfo KeyStorageInfo
        {
            get
            {
                return this.keyStorageInfo;
            }
        }

        public bool Silent
        {
            get
            {
                return this.silent;
            }
        }

        /// <summary>
        /// Requires ContainerName to be null; otherwise it throws InvalidOperationException
        /// carrying that name. The unnamed key is ephemeral and allows plaintext export, so the
        /// method can return the certificate together with the private key as a GenericPrivateBlob.
        /// SignHelper.SignKsp(byte[], byte[]) can import that blob. If building the certificate or
        /// exporting fails, the key is disposed and the exception rethrown.
        /// </summary>
        public KeyValuePair<X509Certificate2, byte[]> AddNonPersistedSelfSignedCertificate()
        {
            if (this.KeyStorageInfo.ContainerName != null)
            {
                throw new InvalidOperationException(this.KeyStorageInfo.ContainerName);
            }

            CngKey persistedPrivateKey = null;
            try
            {
                persistedPrivateKey = this.CreateCngKey(overwriteExisting: false);
                return new KeyValuePair<X509Certificate2, byte[]>(
                    this.GetCertificate(persistedPrivateKey.Handle.DangerousGetHandle()),
                    persistedPrivateKey.Export(CngKeyBlobFormat.GenericPrivateBlob));
            }
            catch (Exception)
            {
                if (persistedPrivateKey != null)
                {
                    persistedPrivateKey.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// Creates the key under ContainerName and self-signs it. The using block disposes only the
        /// CngKey object, while a named key stays in the provider's storage. Without
        /// overwriteExisting, creating over a name that already exists fails.
        /// </summary>
        public X509Certificate2 AddSelfSignedCertificate(bool overwriteExisting)
        {
            using (var persistedPrivateKey = this.CreateCngKey(overwriteExisting))
            {
                return this.GetCertificate(persistedPrivateKey.Handle.DangerousGetHandle());
            }
        }

        private CngKey CreateCngKey(bool overwriteExisting)
        {
            var creationParameters = new CngKeyCreationParameters();

            creationParameters.ExportPolicy = CngExportPolicies.None;
            // Plaintext export is allowed only for unnamed keys, which
            // AddNonPersistedSelfSignedCertificate must export; named keys get no export
            // permission.
            if (this.KeyStorageInfo.ContainerName == null)
            {
                creationParameters.ExportPolicy = CngExportPolicies.AllowPlaintextExport;
            }

            var keyCreationOptions = CngKeyCreationOptions.None;
            // MachineKey puts the key in machine scope instead of the current user's, and
            // OverwriteExistingKey replaces a key of the same name.
            if (this.KeyStorageInfo.UseMachineStore)
            {
                keyCreationOptions |= CngKeyCreationOptions.MachineKey;
            }

            if (overwriteExisting)
            {
                keyCreationOptions |= CngKeyCreationOptions.OverwriteExistingKey;
            }

            creationParameters.KeyCreationOptions = keyCreationOptions;
            creationParameters.KeyUsage = CngKeyUsages.Signing;
            creationParameters.Provider = new CngProvider(this.KeyStorageInfo.KeyStorageProviderName);
            
            // The NCrypt Length property takes the key size in bits as a 4-byte integer. For
            // example, KeyLength 2048 (0x800) becomes the bytes 00 08 00 00 on a little-endian
            // machine.
            creationParameters.Parameters.Add(new CngProperty("Length", BitConverter.GetBytes(this.CertGenerationInfo.KeyLength), CngPropertyOptions.Persist));
            
            creationParameters.UIPolicy = new CngUIPolicy(CngUIProtectionLevels.None);

            // A null name here yields an ephemeral key that is not written to storage.
            return CngKey.Create(new CngAlgorithm("RSA"), this.KeyStorageInfo.ContainerName, creationParameters);
        }

        /// <summary>
        /// Applies the same key settings as CreateCngKey through direct NCrypt calls: open the
        /// provider, create the persisted key, set Length, then finalize. Length must be set before
        /// NCryptFinalizeKey, after which the key becomes usable. Each non-zero status becomes a
        /// CryptographicException. On failure the key handle is disposed, and the provider handle
        /// is released in every case. On success the caller owns the returned key handle.
        /// </summary>
        private SafeNCryptKeyHandle ManualCreateKey(bool overwriteExisting, bool silent)
        {
            SafeNCryptProviderHandle safeProvHandle = null;
            SafeNCryptKeyHandle handle = null;

            var pinnedLengthBytesHandle = GCHandle.Alloc(0, GCHandleType.Pinned);
            try
            {
                var errorCode = NativeCng.NCryptOpenStorageProvider(
                    out safeProvHandle,
                    this.KeyStorageInfo.KeyStorageProviderName,
                    0);
                
                if (errorCode != 0)
                {
                    throw new CryptographicException(errorCode);
                }

                var keyCreationOptions = CngKeyCreationOptions.None;
                if (this.KeyStorageInfo.UseMachineStore)
                {
                    keyCreationOptions |= CngKeyCreationOptions.MachineKey;
                }

                if (overwriteExisting)
                {
                    keyCreationOptions |= CngKeyCreationOptions.OverwriteExistingKey;
                }

                errorCode = NativeCng.NCryptCreatePersistedKey(
                    safeProvHandle,
                    out handle,
                    CngAlgorithmGroup.Rsa.AlgorithmGroup,
                    this.KeyStorageInfo.ContainerName,
                    CngKeyUsages.Signing,
                    keyCreationOptions);
                
                if (errorCode != 0)
                {
                    throw new CryptographicException(errorCode);
                }

                errorCode = NativeCng.NCryptSetProperty(
                        handle,
                        "Length",
                        BitConverter.GetBytes(this.CertGenerationInfo.KeyLength),
                        sizeof(int),
                        unchecked((int)NCryptPropsOptions.Persist));
                
                if (errorCode != 0)
                {
                    throw new CryptographicException(errorCode);
                }

                // SetAcl is requested every time, and Silent is added only when the caller asks,
                // to suppress provider UI during finalization.
                var finalizeFlags = (int)NCryptFinalizeKeyFlags.SetAcl;
                if (silent)
                {
                    finalizeFlags |= (int)NCryptFinalizeKeyFlags.Silent;
                }

                errorCode = NativeCng.NCryptFinalizeKey(
                    handle,
                    finalizeFlags);

                if (errorCode != 0)
                {
                    throw new CryptographicException(errorCode);
                }

                return handle;
            }
            catch (Exception)
            {
                if (handle != null)
                {
                    handle.Dispose();
                }

                throw;
            }
            finally
            {
                if (pinnedLengthBytesHandle.IsAllocated)
                {
                    pinnedLengthBytesHandle.Free();
                }

                if (safeProvHandle != null)
                {
                    safeProvHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Self-signs a certificate over the key behind nCryptKeyHandle, using the subject, dates,
        /// signature algorithm OID and extensions from CertGenerationInfo, and returns it as an
        /// X509Certificate2.
        /// </summary>
        private X509Certificate2 GetCertificate(IntPtr nCryptKeyHandle)
        {
            byte[] name = EncodeOidDistinguishedName(this.CertGenerationInfo.SubjectName);

            KeyProviderInfo ptKeyProvInfo = null;
            // Provider info is filled in only when ContainerName is null. For a named key
            // ptKeyProvInfo stays null and reaches native code as a NULL pointer.
            if (this.KeyStorageInfo.ContainerName == null)
            {
                ptKeyProvInfo = new KeyProviderInfo();
                ptKeyProvInfo.ContainerName = this.KeyStorageInfo.ContainerName;
                ptKeyProvInfo.ProviderName = this.KeyStorageInfo.KeyStorageProviderName;
                ptKeyProvInfo.ProviderType = 0;
                if (this.KeyStorageInfo.UseMachineStore)
                {
                    ptKeyProvInfo.Flags |= (int)CryptAcquireContextFlag.NCryptMachineKey;
                }

                if (this.Silent)
                {
                    ptKeyProvInfo.Flags |= (int)CryptAcquireContextFlag.Silent;
                }

                ptKeyProvInfo.KeySpec = 0;
                ptKeyProvInfo.ParamArray = IntPtr.Zero;
                ptKeyProvInfo.ParamCount = 0;
            }

            SystemTime start = ConvertDateTime(this.CertGenerationInfo.NotBefore);
            SystemTime end = ConvertDateTime(this.CertGenerationInfo.NotAfter);

            var hashAlgObj = new AlgorithmIdentifier { ObjectId = this.CertGenerationInfo.CryptoAlgorithm.Value };

            IntPtr certBlobPtr = IntPtr.Zero;
            GCHandle pinned = new GCHandle();

            try
            {
                var encoded = new DataBlob();
                // The encoded name is pinned so that its address in the DataBlob stays valid
                // during the native call; the finally block unpins it.
                pinned = GCHandle.Alloc(name, GCHandleType.Pinned);
                encoded.Data = pinned.AddrOfPinnedObject();
                encoded.Size = name.Length;

                certBlobPtr = CryptoApi.CertCreateSelfSignCertificate(
                    nCryptKeyHandle,
                    encoded,
                    0,
                    ptKeyProvInfo,
                    hashAlgObj,
                    start,
                    end,
                    this.CertGenerationInfo.Extensions.ToArray());

                // IntPtr.Zero signals failure. Because the import sets SetLastError,
                // GetLastWin32Error returns the native error code here.
                if (certBlobPtr == IntPtr.Zero)
                {
                    throw new CryptographicException(Marshal.GetLastWin32Error());
                }

                // The context is read as a certificate context to reach its store handle, which is
                // closed before the context is wrapped.
                var ctxt = (CertContextStruct)Marshal.PtrToStructure(certBlobPtr, typeof(CertContextStruct));
                CryptoApi.CertCloseStore(ctxt.CertStore, 0);
                
                var certificate = new X509Certificate2(certBlobPtr);

                return certificate;
            }
            finally
            {
                if (pinned.IsAllocated)
                {
                    pinned.Free();
                }

                // The native context reference from the create call is freed on both success and
                // failure, after the X509Certificate2 has been built from it.
                if (certBlobPtr != IntPtr.Zero)
                {
                    _ = CryptoApi.CertFreeCertificateContext(certBlobPtr);
                }
            }
        }

        /// <summary>
        /// Builds the DER-encoded X.500 name for a single common name, so a subject of server01
        /// becomes CN=server01. The subject is not escaped, so a comma in it is read as
        /// distinguished name syntax. Invariant culture keeps the formatting independent of the
        /// current locale.
        /// </summary>
        private static byte[] EncodeOidDistinguishedName(string subjectName)
        {
            var distinguishedName = new X500DistinguishedName(string.Format(System.Globalization.CultureInfo.InvariantCulture, "CN={0}", subjectName), X500DistinguishedNameFlags.None);
            var name = distinguishedName.RawData;
            return name;
        }

        /// <summary>
        /// Copies the DateTime fields as they are, with no time-zone conversion. DayOfWeek casts
        /// directly because both .NET and SYSTEMTIME number Sunday as 0.
        /// </summary>
        private static SystemTime ConvertDateTime(DateTime dt)
        {
            var sys = new SystemTime
                          {
                              Year = (ushort)dt.Year,
                              Month = (ushort)dt.Month,
                              Day = (ushort)dt.Day,
                              DayOfWeek = (ushort)dt.DayOfWeek,
                              Milliseconds = (ushort)dt.Millisecond,
                              Minute = (ushort)dt.Minute,
                              Second = (ushort)dt.Second,
                              Hour = (ushort)dt.Hour
                          };

            return sys;
        }
    }
}
