/*
 * Builds readable descriptions of the host: an operating system string, and a list of installed
 * .NET Framework versions read from the registry. GetOsVersion passes one ref string through two
 * helpers. GetOsVersionFromOsInfo fills it from OSInfo plus the bitness from GetPlatform.
 * GetOSVersionFromWMI then replaces it only when WMI yields a non-empty caption, so the WMI text
 * wins and the OSInfo text is the fallback. Environment.OSVersion.VersionString is used when both
 * leave it blank. Each method catches its own exceptions and either traces them or falls back to a
 * default, so none of them throws to the caller.
 */
using Ellavan.Common.Services.Native;
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Management;

namespace Ellavan.Common.Services
{
    public class EnvironmentHelper
    {
        public static string GetOsVersion()
        {
            // Starts empty so a blank result from both helpers can be detected and replaced by the
            // runtime's version string.
            string osVersion = string.Empty;
            GetOsVersionFromOsInfo(ref osVersion);
            GetOSVersionFromWMI(ref osVersion);
            return osVersion;
        }

        public static string GetDotNetVersion()
        {
            string netVersionString = string.Empty;
            try
            {
                RegistryKey subkey;
                // Registry.LocalMachine.ToString() gives the hive name, and the trailing backslash
                // turns it into the prefix of a full key path that the static Registry.GetValue
                // accepts.
                string ndpPath = Registry.LocalMachine.ToString() + @"\";
                using (subkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\NET Framework Setup\NDP\"))
                {
                    // If the NDP key is absent, OpenSubKey returns null and the resulting
                    // exception is caught below, giving an empty string; otherwise each subkey's
                    // value is joined with ", " in subkey order.
                    foreach (var net in subkey.GetSubKeyNames())
                    {
                        // The third argument is returned when the key exists but has no Version
                        // value, so a subkey named v4 without one contributes "v4\CRL Not
                        // Present"; a non-string value throws on the cast, and the catch then
                        // returns whatever was joined before it.
                        var netVersion = (string)Registry.GetValue(ndpPath + @"Software\Microsoft\NET Framework Setup\NDP\" + net, "Version", net + @"\CRL Not Present");
                        if (string.IsNullOrEmpty(netVersionString))
                            netVersionString = netVersion;
                        else
                            netVersionString = netVersionString + ", " + netVersion;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception on GetDotNetVersion " + ex.ToString());
            }
            return netVersionString;
        }

        public static void GetOSVersionFromWMI(ref string OSVersion)
        {
            try
            {
                string systemCaption = string.Empty;
                string productType = string.Empty;
                string archType = string.Empty;
                string servicePack = string.Empty;

                string osVersionInfo;
                try
                {
                    // Only the first Win32_OperatingSystem instance that has a caption is used,
                    // because the loop breaks as soon as Caption is non-empty.
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                    {
                        foreach (ManagementObject objOperating_System in searcher.Get())
                        {
                            foreach (var s in objOperating_System.Properties)
                            {
                                // Property names are compared case-insensitively, and values that
                                // are not strings become null through the as cast and are then
                                // skipped by the emptiness checks below.
                                if (string.Compare(s.Name, "Caption", true) == 0)
                                    systemCaption = s.Value as string;
                                else if (string.Compare(s.Name, "CSDVersion", true) == 0)
                                    servicePack = s.Value as string;
                                else if (string.Compare(s.Name, "OSArchitecture", true) == 0)
                                    archType = s.Value as string;
                                else if (string.Compare(s.Name, "ProductType", true) == 0)
                                    productType = s.Value as string;
                            }
                            if (!string.IsNullOrEmpty(systemCaption))
                                break;
                        }

                        if (!string.IsNullOrEmpty(systemCaption))
                        {
                            // Parts are joined with single spaces in the order caption, product
                            // type, service pack, architecture, and each is skipped when empty.
                            osVersionInfo = systemCaption;
                            if (!string.IsNullOrEmpty(productType))
                                osVersionInfo = osVersionInfo + " " + productType;
                            if (!string.IsNullOrEmpty(servicePack))
                                osVersionInfo = osVersionInfo + " " + servicePack;
                            if (!string.IsNullOrEmpty(archType))
                                osVersionInfo = osVersionInfo + " " + archType;
                        }
                        else
                        {
                            osVersionInfo = string.Empty;
                        }
                    }
                }
                catch (Exception)
                {
                    // A WMI failure is treated like an empty result, so any value already in
                    // OSVersion is kept.
                    osVersionInfo = string.Empty;
                }

                // Only a non-empty WMI result overwrites the caller's value, which preserves the
                // string from the OSInfo step.
                if (!string.IsNullOrEmpty(osVersionInfo))
                {
                    OSVersion = osVersionInfo;
                }
                // Falls back when the value is null, empty or whitespace only.
                if (string.IsNullOrEmpty(OSVersion) || string.IsNullOrEmpty(OSVersion.Trim()))
                {
                    OSVersion = Environment.OSVersion.VersionString;
                }
            }
            catch (Exception)
            {
                OSVersion = Environment.OSVersion.VersionString;
            }
        }

        /// <summary>
        /// Joins name, edition, platform and service pack with spaces, skipping empty parts, but
        /// only when OSInfo.Name is non-empty; otherwise, or on an exception, osVersion stays as
        /// the caller passed it.
        /// </summary>
        public static void GetOsVersionFromOsInfo(ref string osVersion)
        {
            try
            {
                string platform = GetPlatform();
                string name = OSInfo.Name;
                string edition = OSInfo.Edition;
                string servicePack = OSInfo.ServicePack;
                if (!string.IsNullOrEmpty(name))
                    osVersion = name + (string.IsNullOrEmpty(edition) ? string.Empty : " " + edition) + (string.IsNullOrEmpty(platform) ? string.Empty : " " + platform) + (string.IsNullOrEmpty(servicePack) ? string.Empty : " " + servicePack);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception on GetOsVersionFromOsInfo " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns "x64" or "x86" from the native OSBits check, and an empty string for Unknown,
        /// for any other platform or when the check throws.
        /// </summary>
        public static string GetPlatform()
        {
            OSBits.Platform osBits = Ellavan.Common.Services.Native.OSBits.Platform.X64;
            string platform = string.Empty;
            try
            {
                OSBits ob = new Ellavan.Common.Services.Native.OSBits();
                osBits = ob.GetPlatform();

                if (osBits != Ellavan.Common.Services.Native.OSBits.Platform.Unknown)
                {
                    if (osBits == Ellavan.Common.Services.Native.OSBits.Platform.X64)
                        platform = "x64";
                    if (osBits == Ellavan.Common.Services.Native.OSBits.Platform.X86)
                        platform = "x86";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception on GetPlatform " + ex.ToString());
            }
            return platform;
        }
    }
}
