/*
 * Declares a copier that takes records of T from an IDataSetReader under a cancellation token,
 * with separate start and end operations and a settable BulkNodeCount.
 */
using System.Threading;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.AuditArchive
{
    public interface IAuditArchiveBulkDataCopier<in T>
    {
        void StartOperations();
        void Copy(IDataSetReader<T> reader, CancellationToken cancellationToken);
        int BulkNodeCount { get; set; }
        void EndOperations();
    }
}
