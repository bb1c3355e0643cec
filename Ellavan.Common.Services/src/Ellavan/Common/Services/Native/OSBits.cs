/*
 * Reports whether Windows runs natively as x86 or x64 by calling GetNativeSystemInfo and mapping
 * its processor architecture code. Versions too old for that call are taken to be x86 without
 * asking.
 */
namespace Ellavan.Common.Services.Native
{
    using System;
    using System.Runtime.InteropServices;

    public class OSBits
    {
        /// <summary>
        /// Field order and types mirror the Win32 SYSTEM_INFO layout, since the struct is
        /// marshalled by reference to GetNativeSystemInfo.
        /// </summary>
        internal struct SystemInfo
        {
            public ushort ProcessorArchitecture;
            public ushort Reserved;
            public uint PageSize;
            public IntPtr MinimumApplicationAddress;
            public IntPtr MaximumApplicationAddress;
            public UIntPtr ActiveProcessorMask;
            public uint NumberOfProcessors;
            public uint ProcessorType;
            public uint AllocationGranularity;
            public ushort ProcessorLevel;
            public ushort ProcessorRevision;
        }

        [DllImport("kernel32.dll", EntryPoint = "GetNativeSystemInfo")]
        private static extern void GetNativeSystemInfo(ref SystemInfo pSystemInfo);

        public Platform GetPlatform()
        {
            //GetNativeSystemInfo API is available since Windows XP only
            if ((!(OSInfo.MajorVersion == 5  &&  OSInfo.MinorVersion >0)) && (OSInfo.MajorVersion <= 5))
            {
                // Reached when the major version is below 5, or is 5 with minor 0; for example 5.1
                // and 6.x go on to the native call.
                return Platform.X86;
            }

            SystemInfo systemInfo = new SystemInfo();
            GetNativeSystemInfo(ref systemInfo);

            switch (systemInfo.ProcessorArchitecture)
            {
                // 0 and 9 are the Win32 codes for Intel x86 and AMD64.
                case 0:
                    return Platform.X86;
                case 9:
                    return Platform.X64;
                default:
                    // Any other architecture code lands here.
                    return Platform.Unknown;
            }
        }

        /// <summary>
        /// The lower-case members share values with X86 and X64, so comparisons treat them as the
        /// same platform.
        /// </summary>
        public enum Platform
        {
            X86,
            X64,
            Unknown,
            /// <summary>The lower-case names 011's DB_Utils gives the two architectures.</summary>
            x86 = X86,
            x64 = X64
        }
    }
}
