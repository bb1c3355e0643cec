using System;

namespace Ellavan.Common.Services
{
    /// <summary>
    /// Name, edition, service pack and version numbers of the running operating system, as the
    /// runtime reports them.
    /// </summary>
    internal static class OSInfo
    {
        public static string Name
        {
            get { return Environment.OSVersion.VersionString; }
        }

        /// <summary>
        /// The runtime does not report an edition, so this is empty.
        /// </summary>
        public static string Edition
        {
            get { return string.Empty; }
        }

        public static string ServicePack
        {
            get { return Environment.OSVersion.ServicePack; }
        }

        public static int MajorVersion
        {
            get { return Environment.OSVersion.Version.Major; }
        }

        public static int MinorVersion
        {
            get { return Environment.OSVersion.Version.Minor; }
        }
    }
}
