/// <summary>
/// Shared checks that turn native failures and disposed state into managed exceptions.
/// </summary>
internal static class NativeErrorHelper
{
    internal static void ThrowIfDisposed(bool disposed, string objectName)
    {
        if (disposed)
        {
            throw new global::System.ObjectDisposedException(objectName);
        }
    }

    /// <summary>
    /// Must run straight after the failing P/Invoke, or another call may overwrite the last error
    /// value.
    /// </summary>
    internal static void ThrowLastWin32Error()
    {
        throw new global::System.ComponentModel.Win32Exception(global::System.Runtime.InteropServices.Marshal.GetLastWin32Error());
    }
}
