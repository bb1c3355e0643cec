/*
 * Declares the collector contracts. ICollector returns activity records in batches, is told when
 * each batch is handled, gives an activity updater, says whether records may be dumped, and
 * finishes with a completion code. ISitCollector looks for an available session time, obtains that
 * session and finishes it. Both share CleanUp through ICommonCollector.
 */
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Collector
{
    public interface ICollector : ICommonCollector
    {
        string CollectorName { get; }

        IEnumerable<IACNode> GetActivityRecords();

        void ActivityRecordBatchIsHandled();

        ActivityUpdater GetActivityUpdater();

        bool DumpActivityRecordsIsAllowed();
        CompletionCode Finish(bool closeSession);
    }

    public interface ISitCollector : ICommonCollector
    {
        string CollectorName { get; }

        DateTime? GetAvailableSession();

        void ObtainSession(DateTime sessionTime);
        CompletionCode Finish(bool success);
    }

    public interface ICommonCollector
    {
        void CleanUp();

    }
}
