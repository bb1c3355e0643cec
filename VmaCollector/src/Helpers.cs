// Part of the VMA host (177), missing from the tree and written from its callers in CollectionRunner:
// its helpers. WaitForMultipleObjects is the Windows call itself; where kernel32 cannot be had the
// call throws and the caller's error path runs.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Ellavan.Vma.Host.Helpers
{
    public static class DirectoryHelper
    {
        /// <summary>Deletes the folder with its content; a failure is traced and false.</summary>
        public static bool TryDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Could not delete '" + path + "': " + ex.Message);
                return false;
            }
        }
    }
}

/// <summary>In the global namespace, where Program's ExternalCollectorRunner finds it.</summary>
public static class WinPreparation
{
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds);
}
