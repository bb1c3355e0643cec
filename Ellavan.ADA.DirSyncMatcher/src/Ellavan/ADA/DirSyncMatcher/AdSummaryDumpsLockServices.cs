/*
 * Creates a named reader-writer lock per scope item, whose name is AdSummaryDumps_ followed by the
 * item's Guid.
 */
using System;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.DirSyncMatcher
{
    public class AdSummaryDumpsLockServices
    {
        public static ReaderWriterResourceLock CreateResourceLock(Guid scopeItemId)
        {
            return new ReaderWriterResourceLock($"AdSummaryDumps_{scopeItemId}");
        }
    }
}
