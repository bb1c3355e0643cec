using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.Compression.Zlib.Deflate.Interop
{
    /// <summary>
    /// Owns one block of unmanaged memory the size of the marshalled T. Dispose frees it, and each
    /// call to Dispose frees the same pointer again.
    /// </summary>
    internal class UnmanagedMemoryWrapper<T> : IDisposable where T : struct
    {
        private readonly IntPtr _hMem;

        public UnmanagedMemoryWrapper()
        {
            _hMem = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
        }

        public IntPtr Pointer
        {
            get { return _hMem; }
        }

        public void MarshalToManaged(out T result)
        {
            result = (T)Marshal.PtrToStructure(Pointer, typeof(T));
        }

        public void MarshalToUnmanaged(ref T result)
        {
            // fDeleteOld is false: T's fields are not freed before being overwritten.
            Marshal.StructureToPtr(result, Pointer, false);
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(Pointer);
        }
    }
}
