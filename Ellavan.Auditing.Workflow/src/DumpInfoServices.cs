/*
 * Deletes dump files through FileHelper.DeleteFileSafe and skips a null collection, null entries
 * and entries whose DumpPath is null or empty.
 */
using System.Collections.Generic;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Workflow
{
    public class DumpInfoServices
    {
        public static void SafeDelete(IEnumerable<DumpInfo> dumpInfos)
        {
            if (dumpInfos == null)
                return;

            // Each entry goes through the single-item overload, so its checks apply per entry.
            foreach (var dumpItem in dumpInfos)
                SafeDelete(dumpItem);
        }

        public static void SafeDelete(DumpInfo dumpInfo)
        {
            if (dumpInfo == null || string.IsNullOrEmpty(dumpInfo.DumpPath))
                return;

            FileHelper.DeleteFileSafe(dumpInfo.DumpPath);
        }
    }
}
