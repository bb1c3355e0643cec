/*
 * Lists snapshot stages as bit flags, each a distinct bit from 1 to 64, so several stages can be
 * combined in one value.
 */
namespace Ellavan.Spa.Common.Sit.Task.Container
{
    using System;

    [Flags]
    internal enum SnapshotStatus
    {
        Creating = 1,

        UploadingToHistoricalSession = 1 << 1,

        UploadingToDatabase = 1 << 2,

        UploadingToAuditCore = 1 << 3,

        CalculatingMetrics = 1 << 4,

        Removing = 1 << 5,
        
        Unknown = 1 << 6
    }
}
