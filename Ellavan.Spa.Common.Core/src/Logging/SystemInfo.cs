/*
 * Reads system and process figures: total physical memory through a native call, the current
 * process's working set and peak working set, and an OS architecture string from an environment
 * variable. Memory results are in megabytes, truncated by integer division.
 */
using Common.Logging;
using System;
using System.Diagnostics;


using System.Runtime.InteropServices;

namespace Ellavan.Spa.Common.Core.Logging
{
    public static class SystemInfo
    {
        public static ulong GetTotalPhysicalMemory()
        {
            var status = new NativeMethods.MemoryStatusEx();
            if (!NativeMethods.GlobalMemoryStatusEx(status))
            {
                // A failed native call is reported as 0 rather than as an exception.
                return 0;
            }

            // Example: 8589934592 bytes / 1024 / 1024 = 8192.
            return status.TotalPhys / 1024 / 1024;
        }

        public static long GetProcessPeakMemory()
        {
            return Process.GetCurrentProcess().PeakWorkingSet64 / 1024 / 1024;
        }

        public static long GetProcessCurrentMemory()
        {
            return Process.GetCurrentProcess().WorkingSet64 / 1024 / 1024;
        }

        public static string GetOsArchitecture()
        {
            var result = "x64";
            try
            {
                // Reads the machine-level variable. When it is set and non-empty, its own value is
                // returned; otherwise "x64" stays.
                string env = Environment.GetEnvironmentVariable("ProgramW6432", EnvironmentVariableTarget.Machine);

                if (String.IsNullOrEmpty(env) == false)
                {
                    result = env;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the default is kept, so the method does not throw.
                _logger.Error("Unable to obtain temporary variable ProgramW6432 to determine OS Architecture. The x64 as default", ex);
            }

            return result;
        }

        #region Private fields

	    private static readonly ILog _logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
