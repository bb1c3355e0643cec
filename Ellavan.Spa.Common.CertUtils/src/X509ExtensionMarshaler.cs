/*
 * Custom marshaler that turns an X509Extension array into one native block. A KeyHandleInfo header
 * holds the entry count in Flags, and its Handle points to a contiguous array of ExtensionInfo
 * entries, each with its own HGlobal copy of the extension bytes. CleanUpNativeData walks the same
 * layout to free each entry's bytes, then the array, then the header. Only the managed-to-native
 * direction does any work, and native-to-managed returns null.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

internal sealed class X509ExtensionMarshaler : ICustomMarshaler
{
    private static X509ExtensionMarshaler instance = new X509ExtensionMarshaler();

    public object MarshalNativeToManaged(IntPtr pNativeData)
    {
        return null;
    }

    public IntPtr MarshalManagedToNative(object managedObj)
    {
        X509Extension[] extensions = managedObj as X509Extension[];
        if (extensions == null)
        {
            throw new ArgumentOutOfRangeException(nameof(managedObj), managedObj.GetType(), typeof(X509Extension[]).ToString());
        }

        KeyHandleInfo list = default(KeyHandleInfo);
        list.Flags = extensions.Length;
        int entrySize = Marshal.SizeOf(typeof(ExtensionInfo));
        list.Handle = Marshal.AllocHGlobal(list.Flags * entrySize);
        for (int index = 0; index < list.Flags; index++)
        {
            // Entry i starts i times the struct size past the array base, so entry 2 begins two
            // entry sizes past the base.
            IntPtr entryPtr = new IntPtr(((IntPtr)list.Handle).ToInt64() + index * entrySize);
            ExtensionInfo info = default(ExtensionInfo);
            X509Extension extension = extensions[index];
            info.Critical = extension.Critical;
            info.ObjectId = extension.Oid.Value;
            info.Value = new DataBlob();
            byte[] rawData = extension.RawData;
            // With no raw data the blob stays empty, so the later FreeHGlobal receives a zero
            // pointer, which it ignores.
            if (rawData != null)
            {
                info.Value.Size = rawData.Length;
                info.Value.Data = Marshal.AllocHGlobal(rawData.Length);
                Marshal.Copy(rawData, 0, info.Value.Data, rawData.Length);
            }

            Marshal.StructureToPtr<ExtensionInfo>(info, entryPtr, false);
        }

        IntPtr result = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(KeyHandleInfo)));
        Marshal.StructureToPtr<KeyHandleInfo>(list, result, false);
        return result;
    }

    public void CleanUpNativeData(IntPtr pNativeData)
    {
        KeyHandleInfo list = (KeyHandleInfo)Marshal.PtrToStructure(pNativeData, typeof(KeyHandleInfo));
        int entrySize = Marshal.SizeOf(typeof(ExtensionInfo));
        for (int index = 0; index < list.Flags; index++)
        {
            Marshal.FreeHGlobal(((ExtensionInfo)Marshal.PtrToStructure(new IntPtr(((IntPtr)list.Handle).ToInt64() + index * entrySize), typeof(ExtensionInfo))).Value.Data);
        }

        Marshal.FreeHGlobal(list.Handle);
        Marshal.FreeHGlobal(pNativeData);
    }

    public void CleanUpManagedData(object managedObj)
    {
    }

    public int GetNativeDataSize()
    {
        // Returning -1 tells the runtime that the native data is not a fixed-size value type.
        return -1;
    }

    public static ICustomMarshaler GetInstance(string cookie)
    {
        return instance;
    }
}
