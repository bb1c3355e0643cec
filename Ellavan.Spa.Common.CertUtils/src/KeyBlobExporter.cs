/*
 * Reads a certificate context property in two calls: the first call passes no buffer and learns
 * the size, then an HGlobal buffer is allocated and filled. TryReadKeyInfo copies property 2 into
 * a KeyProviderInfo this way.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

internal static class KeyBlobExporter
{
    private static bool TryGetProperty(nint certContext, int propertyId, out nint buffer)
    {
        int size = 0;
        buffer = IntPtr.Zero;
        int error;
        if (!CryptoApi.CertGetCertificateContextProperty(certContext, propertyId, IntPtr.Zero, ref size))
        {
            error = Marshal.GetLastWin32Error();
            // This error means the property is absent, so the method returns false instead of
            // throwing.
            if (error == -2146885628)
            {
                return false;
            }

            throw new CryptographicException(error);
        }

        // The caller owns this buffer. Because it is an out value, the caller's finally block can
        // see it even if the next call throws.
        buffer = Marshal.AllocHGlobal(size);
        if (!CryptoApi.CertGetCertificateContextProperty(certContext, propertyId, buffer, ref size))
        {
            error = Marshal.GetLastWin32Error();
            throw new CryptographicException(error);
        }

        return true;
    }

    public static bool TryReadKeyInfo(nint certContext, out KeyProviderInfo info)
    {
        bool result;
        nint buffer = IntPtr.Zero;
        info = new KeyProviderInfo();
        try
        {
            if (!TryGetProperty(certContext, 2, out buffer))
            {
                result = false;
            }
            else
            {
                info = (KeyProviderInfo)Marshal.PtrToStructure(buffer, typeof(KeyProviderInfo));
                // Cleared so the returned struct holds no pointer taken from the buffer that is
                // freed below.
                info.ParamArray = IntPtr.Zero;
                result = true;
            }
        }
        finally
        {
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        return result;
    }
}
