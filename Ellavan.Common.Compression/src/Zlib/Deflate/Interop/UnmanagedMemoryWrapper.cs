using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.Compression.Zlib.Deflate.Interop
{
    /// <summary>
    /// Owns one block of unmanaged memory the size of the marshalled T. Dispose frees it once;
    /// later calls to Dispose do nothing.
    /// </summary>
    internal class UnmanagedMemoryWrapper<T> : IDisposable where T : struct
    {
        private readonly IntPtr _hMem;
        private bool _disposed;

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
            if (_disposed)
                return;
            _disposed = true;
            Marshal.FreeHGlobal(Pointer);
        }
    }
}
