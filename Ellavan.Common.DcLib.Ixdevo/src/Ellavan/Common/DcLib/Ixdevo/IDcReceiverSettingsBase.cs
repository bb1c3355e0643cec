/*
 * Read-only receiver settings: batch and page sizes for reading, storing, removing and searching
 * documents, a vacuum ratio, and timing intervals and retention spans.
 */
using System;

namespace Ellavan.Common.DcLib.Ixdevo
{
    public interface IDcReceiverSettingsBase
    {
        int DocumentReadPageSize { get; }
        int DocumentStoreBatchSize { get; }
        int DocumentRemoveBatchSize { get; }
        int DocumentSearchBatchSize { get; }

        double VacuumRatio { get; }
        TimeSpan EmptySourceReadInterval { get; }
        TimeSpan SourceListUpdateInterval { get; }
        TimeSpan OldDataRetention { get; }
        TimeSpan OldDataDeleteInterval { get; }
    }

}
