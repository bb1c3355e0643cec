// Written from its caller DebugHelper.WaitDebugger; the original declarations were lost. The
// P/Invoke targets Windows' kernel32 (on Mono the call fails at run time).
namespace Ellavan.SQLA.Common.Native
{
    using System;
    using System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CheckRemoteDebuggerPresent(IntPtr hProcess, [MarshalAs(UnmanagedType.Bool)] out bool isDebuggerPresent);
    }
}
