/*
 * Moves records from an IDataSetReader into one bulk container per Copy call and hands it to the
 * archive writer. Records are fetched one at a time by the read strategy and given to copyFunc,
 * which fills the container and returns how many records to count. A batch ends when that count
 * reaches BulkNodeCount, the reader hits end of data, or the strategy returns false.
 */
using System;
using System.Globalization;
using System.Threading;

using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.AuditArchive
{
    public class AuditArchiveBulkDataCopier<T>
    {
        /// <summary>
        /// Limit on the summed copyFunc counts for one batch; set to 1 by the constructor, and a
        /// value of zero or less makes Copy put nothing and log a warning.
        /// </summary>
        int bulkNodeCount;
        readonly IAuditArchiveGenericWriter writer;
        readonly Delegates.TryGetNextRecordStrategy<T> readStrategy;

        static readonly Type recordType = typeof(T);
        static readonly ILog log = LogManager.GetCurrentClassLogger();

        public int BulkNodeCount
        {
            get { return this.bulkNodeCount; }
            set { this.bulkNodeCount = value; }
        }

        /// <summary>
        /// The return value is added to the batch count; returning 0 adds a record to the container
        /// without moving toward the limit.
        /// </summary>
        public delegate int CopyDelegate<in TRecord>(IACNode container, TRecord source, CancellationToken cancellationToken);

        public AuditArchiveBulkDataCopier(IAuditArchiveGenericWriter writer, Delegates.TryGetNextRecordStrategy<T> dataReadStrategy)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (dataReadStrategy == null)
                throw new ArgumentNullException("dataReadStrategy");

            this.writer = writer;
            this.readStrategy = dataReadStrategy;
            this.BulkNodeCount = 1;
        }

        public void Copy(IDataSetReader<T> reader, CopyDelegate<T> copyFunc, CancellationToken cancellationToken)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (copyFunc == null)
                throw new ArgumentNullException("copyFunc");

            // Returning before the container is made means an exhausted reader causes no write and
            // no log entry.
            if (reader.IsEof())
                return;

            using (var container = this.writer.MakeRecordsBulkContainer())
            {
                int i = 0;
                // With BulkNodeCount 100 and copyFunc returning 3 each time, the loop runs 34
                // times and ends with i = 102, so the limit can be overshot.
                for (; i < this.BulkNodeCount && !reader.IsEof(); )
                {
                    // Cancellation is checked before each read; throwing here leaves the using
                    // block without putting the container.
                    cancellationToken.ThrowIfCancellationRequested();

                    T nextData = default(T);
                    // A false result ends the batch early, but records already added are still put
                    // below.
                    if (!this.readStrategy(reader, ref nextData))
                        break;

                    i += copyFunc(container, nextData, cancellationToken);
                }
                // The container is put only when the count is positive, so if every copyFunc call
                // returned 0, anything it added is discarded.
                if (i > 0)
                {
                    this.writer.PutRecordsBulk(container);
                    AuditArchiveBulkDataCopier<T>.log.Info(
                        String.Format(CultureInfo.InvariantCulture, "<{0}> data has been copied: number of records={1}", AuditArchiveBulkDataCopier<T>.recordType, i));
                }
                else
                {
                    AuditArchiveBulkDataCopier<T>.log.Warn("Bulk container is empty: skip put records operation!");
                }
            }
        }
    }
}
