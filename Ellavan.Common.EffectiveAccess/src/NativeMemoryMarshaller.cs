/// <summary>
/// Helpers that copy managed data into native memory owned by a SafeGlobalHandle, so the caller
/// decides when it is freed.
/// </summary>
internal static class NativeMemoryMarshaller
{
    /// <summary>
    /// The buffer is exactly bytes.Length long, so an empty array gives a zero-length allocation.
    /// </summary>
    internal static global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle BytesToGlobalHandle(byte[] bytes)
    {
        global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle handle = new global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle(bytes.Length);
        global::System.Runtime.InteropServices.Marshal.Copy(bytes, 0, handle.DangerousGetHandle(), bytes.Length);
        return handle;
    }

    /// <summary>
    /// Entries are packed back to back at Marshal.SizeOf&lt;T&gt;() strides; for a 24-byte struct,
    /// item 2 starts at offset 48.
    /// </summary>
    internal static global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle ArrayToGlobalHandle<T>(T[] items) where T : struct
    {
        global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle handle = null;
        // An empty array yields null rather than a zero-length buffer, so callers must cope with a
        // null handle.
        if (items.Length != 0)
        {
            int size = global::System.Runtime.InteropServices.Marshal.SizeOf<T>();
            handle = new global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle(size * items.Length);
            for (int index = 0; index < items.Length; index++)
            {
                global::System.IntPtr itemStruct64 = new global::System.IntPtr(handle.DangerousGetHandle().ToInt64() + index * size);
                // fDeleteOld is false because the freshly allocated memory holds no earlier
                // structure to release.
                global::System.Runtime.InteropServices.Marshal.StructureToPtr<T>(items[index], itemStruct64, false);
            }
        }

        return handle;
    }

    /// <summary>
    /// The buffer is sized from the instance and holds one marshalled copy of the struct.
    /// </summary>
    internal static global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle StructToGlobalHandle<T>(T item) where T : struct
    {
        global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle handle = new global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle(global::System.Runtime.InteropServices.Marshal.SizeOf<T>(item));
        global::System.Runtime.InteropServices.Marshal.StructureToPtr<T>(item, handle.DangerousGetHandle(), false);
        return handle;
    }
}
