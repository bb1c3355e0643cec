/*
 * Lists the key containers held by a CNG storage provider, for the current user or, with
 * machineKeys, for the machine. It opens the provider, then calls NCryptEnumKeys in a loop that
 * passes one enumeration state through every call. Each returned entry is copied into a
 * ContainerInfo until the end status arrives. The provider handle and the enumeration state are
 * released in finally, also when an error status throws.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

internal static class CngKeyEnumerator
{
    [DllImport("ncrypt.dll")]
    private static extern int NCryptFreeBuffer(IntPtr pvInput);

    public static ICollection<ContainerInfo> EnumerateKeys(CngProvider provider, bool machineKeys)
    {
        SafeNCryptProviderHandle providerHandle;
        CngKeyOpenOptions options;
        int status;
        List<ContainerInfo> keys = new List<ContainerInfo>();
        providerHandle = null;
        IntPtr enumState = IntPtr.Zero;
        // Silent keeps the provider from showing any UI while it enumerates.
        options = CngKeyOpenOptions.Silent;
        if (machineKeys)
        {
            options |= CngKeyOpenOptions.MachineKey;
        }

        try
        {
            int openStatus = NativeCng.NCryptOpenStorageProvider(out providerHandle, provider.Provider, 0);
            if (openStatus != 0)
            {
                throw new CryptographicException(openStatus);
            }

            while (true)
            {
                IntPtr keyName;
                status = NativeCng.NCryptEnumKeys(providerHandle, null, out keyName, ref enumState, (int)options);
                // This status ends the loop normally, and any other nonzero status throws.
                if (status == -2146893782)
                {
                    break;
                }

                if (status != 0)
                {
                    throw new CryptographicException(status);
                }

                ContainerInfo key = (ContainerInfo)Marshal.PtrToStructure(keyName, typeof(ContainerInfo));
                NCryptFreeBuffer(keyName);
                keys.Add(key);
            }

            return keys;
        }
        finally
        {
            if (providerHandle != null)
            {
                providerHandle.Dispose();
            }

            if (enumState != IntPtr.Zero)
            {
                NCryptFreeBuffer(enumState);
            }
        }
    }
}
