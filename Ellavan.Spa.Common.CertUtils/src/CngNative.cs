/*
 * Declares P/Invoke entry points into ncrypt.dll for CNG key storage and into crypt32.dll for
 * creating self-signed certificates and releasing their contexts. The NCrypt functions return a
 * status code that is 0 on success, and callers turn any other value into a
 * CryptographicException. SetLastError = true lets callers read the Win32 error after a crypt32
 * call returns NULL or false.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

internal static class NativeCng
{
    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int NCryptFreeObject(IntPtr nCryptHandle);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int NCryptOpenStorageProvider(out SafeNCryptProviderHandle phProvider, string pszProviderName, int dwFlags);

    /// <summary>
    /// A null pszKeyName asks the provider for an ephemeral key. The flags are the
    /// CngKeyCreationOptions bits, such as MachineKey and OverwriteExistingKey, passed as their
    /// integer value.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptCreatePersistedKey", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int NCryptCreatePersistedKey(SafeNCryptProviderHandle hProvider, out SafeNCryptKeyHandle phKey, string pszAlgId, string pszKeyName, CngKeyUsages dwLegacyKeySpec, CngKeyCreationOptions dwFlags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptFinalizeKey", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int NCryptFinalizeKey(SafeNCryptKeyHandle hKey, int dwFlags);

    /// <summary>
    /// cbData must equal the length of pbData; the key length property is set this way as four
    /// bytes.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptSetProperty", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int NCryptSetProperty(SafeNCryptKeyHandle hObject, string pszProperty, byte[] pbData, int cbData, int dwFlags);

    /// <summary>
    /// Called with a null pbSignature and cbSignature 0, it only writes the required signature size
    /// to pcbResult. paddingInfo must have the layout that the padding flag in dwFlags expects.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptSignHash", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int NCryptSignHash(SafeNCryptKeyHandle hKey, ref PaddingInfo paddingInfo, [In] byte[] pbHashValue, int cbHashValue, [Out] byte[] pbSignature, int cbSignature, out int pcbResult, int dwFlags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptEnumKeys", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int NCryptEnumKeys(SafeNCryptProviderHandle hProvider, string pszScope, out IntPtr ppKeyName, ref IntPtr ppEnumState, int dwFlags);
}

internal static class CryptoApi
{
    /// <summary>
    /// Returns a pointer to a new certificate context, or IntPtr.Zero on failure. The class-typed
    /// arguments marshal as pointers, so a null KeyProviderInfo reaches native code as a NULL
    /// pointer.
    /// </summary>
    [DllImport("crypt32.dll", EntryPoint = "CertCreateSelfSignCertificate", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr CertCreateSelfSignCertificate(IntPtr phKey, [In]DataBlob pSubjectIssuerBlob, int dwFlags, [In]KeyProviderInfo pKeyProvInfo, [In]AlgorithmIdentifier pSignatureAlgorithm, [In]SystemTime pStartTime, [In]SystemTime pEndTime, [In]X509Extension[] extensionrAry);

    [DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, [In]int dwPropId, [In]IntPtr pvData, ref int pcbData);

    [DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateContext", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool CertFreeCertificateContext(IntPtr pCertContext);

    [DllImport("crypt32.dll", EntryPoint = "CertCloseStore", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool CertCloseStore(IntPtr certStore, int flags);
}
