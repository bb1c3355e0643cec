/*
 * Builds a status provider that keeps a SitInstanceManagerStatus as JSON in a fixed-name file
 * under a given directory. GetSitStatusFileName forms the path, CreateStatusFileAccessor wraps it
 * in a file accessor with a JSON serializer, and CreateStatusProvider pairs that accessor with a
 * monitor lock. Each call to GetSitStatusProvider makes its own lock object, so providers from
 * separate calls don't share one.
 */
using System.IO;
using System.Text;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager
{
    public static class SitInstanceManagerStatusProviderFactory
    {
        /// <summary>
        /// Passing false means no byte order mark is written at the start of the status file.
        /// </summary>
        private static readonly Encoding utf8EncodingWithoutBom = new UTF8Encoding(false);
        public static ISitInstanceManagerStatusProvider GetSitStatusProvider(string status)
        {
            ILockPolicy lockPolicy = new MonitorResourceLock(new object());
            return CreateStatusProvider(CreateStatusFileAccessor(GetSitStatusFileName(status)), lockPolicy);
        }

        private static ISitInstanceManagerStatusProvider CreateStatusProvider(IStorageAccessor<SitInstanceManagerStatus> statusAccessor, ILockPolicy lockPolicy)
        {
            ISitInstanceManagerStatusProvider sitInstanceManagerStatusProvider = new SitInstanceManagerStatusProvider(statusAccessor, lockPolicy);
            return sitInstanceManagerStatusProvider;
        }

        private static IStorageAccessor<SitInstanceManagerStatus> CreateStatusFileAccessor(string statusFilePath)
        {
            return new FileStorageAccessor<SitInstanceManagerStatus>(statusFilePath, utf8EncodingWithoutBom, new JsonObjectSerializer<SitInstanceManagerStatus>(), true);
        }

        public static string GetSitStatusFileName(string status)
        {
            // The argument is used as a directory, so "C:\data" gives
            // "C:\data\CentralExportStatus.status".
            string fileName = Path.Combine(status, @"CentralExportStatus.status");
            return fileName;
        }
    }
}
