// Written from its caller (170 HostLauncher.WrapHandle): the duplicate of an inherited handle,
// missing from the tree.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Ellavan.Spa.Common
{
    public static partial class Utils
    {
        private const uint DUPLICATE_SAME_ACCESS = 2;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DuplicateHandle(IntPtr sourceProcess, SafeHandle sourceHandle, IntPtr targetProcess,
            out SafeWaitHandle targetHandle, uint desiredAccess, [MarshalAs(UnmanagedType.Bool)] bool inheritHandle, uint options);

        /// <summary>
        /// A duplicate of the handle within this process (170's launcher wraps an inherited stop
        /// handle with it), so the original can be closed; throws when Windows refuses it.
        /// </summary>
        public static SafeWaitHandle DuplicateCurrentProcessHandle(SafeHandle handle)
        {
            IntPtr process = GetCurrentProcess();
            if (!DuplicateHandle(process, handle, process, out SafeWaitHandle duplicate, 0, false, DUPLICATE_SAME_ACCESS))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            return duplicate;
        }
    }
}
