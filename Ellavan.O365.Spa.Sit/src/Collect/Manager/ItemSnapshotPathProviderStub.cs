/*
 * Implements IItemSnapshotPathProvider with every folder, status file name and snapshot path
 * returned as an empty string. It ignores the work date, holds no state and reads no
 * configuration.
 */
using System;
using System.Collections.Concurrent;

namespace Ellavan.O365.Spa.Sit.Collect.Manager
{
    class ItemSnapshotPathProviderStub : IItemSnapshotPathProvider
    {
        public string DataFolder => string.Empty;

        public string TempSnapshotFolder => string.Empty;

        public string TempRawSnapshotFolder => string.Empty;

        public string CollectStatusFilename => string.Empty;

        public string GetSnapshotPath(DateTime work_Date) => string.Empty;

        public string GetTempSnapshotPath(DateTime work_Date) => string.Empty;

        public string GetTempRawSnapshotPath(DateTime work_Date) => string.Empty;
    }
}
