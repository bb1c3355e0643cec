// Part of Ellavan.Helpers, missing from the tree and written from its caller (136 Program.CreateConfiguration):
// the parent process hands its child an inheritable Windows file-mapping handle, as a number in an
// environment variable. The mapping holds the length of a binary configuration node (4 bytes) and the
// node's bytes. Windows only: elsewhere kernel32 is missing and the call throws.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Ellavan.AuditCore;

namespace Ellavan.Helpers
{
    public static class MemoryMappedFileHelper
    {
        private const uint FILE_MAP_READ = 4;

        public static IACNode ReadNode(long handle)
        {
            var view = MapViewOfFile(new IntPtr(handle), FILE_MAP_READ, 0, 0, UIntPtr.Zero);
            if (view == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                var bytes = new byte[Marshal.ReadInt32(view)];
                Marshal.Copy(view + 4, bytes, 0, bytes.Length);
                using (var deserializer = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.Binary))
                {
                    return deserializer.DeserializeNode(bytes, NodeDeSerializationOpts.Default);
                }
            }
            finally
            {
                UnmapViewOfFile(view);
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(IntPtr fileMapping, uint desiredAccess, uint offsetHigh, uint offsetLow, UIntPtr numberOfBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool UnmapViewOfFile(IntPtr baseAddress);
    }
}
