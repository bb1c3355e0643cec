using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace NOMBA
{
    /// <summary>
    /// The worker's tuning values under the NOMBA registry key (the same key NOMBA.Logging reads:
    /// SOFTWARE\Ellavan\NOMBA, under WOW6432Node in a 64-bit process). A missing key or value gives
    /// the default, which is the PowershellConnection default.
    /// </summary>
    public static class NombaRegistryKeys
    {
        public static bool ReadEWorkerExtendedTrace()
        {
            return ReadInt("EWorkerExtendedTrace", 0) != 0;
        }

        public static int ReadPowershellRetryCount()
        {
            return ReadInt("PowershellRetryCount", 3);
        }

        /// <summary>Seconds to wait after the first failed try.</summary>
        public static int ReadPowershellFailPause()
        {
            return ReadInt("PowershellFailPause", 60);
        }

        /// <summary>Seconds added to the pause after each further failed try.</summary>
        public static int ReadPowershellFailPauseDelta()
        {
            return ReadInt("PowershellFailPauseDelta", 30);
        }

        private static int ReadInt(string valueName, int defaultValue)
        {
            try
            {
                string path = IntPtr.Size == 8 ? "SOFTWARE\\WOW6432Node\\Ellavan\\NOMBA" : "SOFTWARE\\Ellavan\\NOMBA";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    if (value != null)
                        return Convert.ToInt32(value);
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError("Failed to load a value from the registry. Error occurred:{0}", exc.ToString());
            }
            return defaultValue;
        }
    }
}
