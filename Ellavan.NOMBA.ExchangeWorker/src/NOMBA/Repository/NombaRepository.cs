using System;
using System.IO;

namespace NOMBA.Repository
{
    /// <summary>
    /// The NOMBA folder of the short-term archive.
    /// </summary>
    internal sealed class NombaRepository
    {
        private readonly string shortTermArchivePath;

        public NombaRepository(string shortTermArchivePath)
        {
            this.shortTermArchivePath = shortTermArchivePath;
        }

        public string GetAuditSystemPath()
        {
            return Path.Combine(shortTermArchivePath, "NOMBA");
        }
    }

    internal static class NombaRepositoryHelper
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The time as a DWORD: whole seconds since 1970-01-01 UTC.
        /// </summary>
        public static uint TimeToDWORD(DateTime time)
        {
            return (uint)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
