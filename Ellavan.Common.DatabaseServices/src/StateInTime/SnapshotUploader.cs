/*
 * Streams configuration objects, or collections of hierarchical data, from an enumerator into an
 * ISnapshotUploader and commits in batches. Each Process overload hands the enumerator to a
 * ProducerConsumer. Its callback applies ThreadPriority to the executing thread, appends the data,
 * and commits when the shared counter hits BatchSize. After Run returns, one last Commit flushes
 * the remainder.
 */
namespace Ellavan.Common.DatabaseServices.StateInTime
{
    using System.Collections.Generic;
    using System.Threading;
    using Ellavan.Common.StateInTimeUpload;
    using Ellavan.Common.Services.Threading;

    public class SnapshotUploader
    {
        private ThreadPriority threadPriority = ThreadPriority.Normal;
        /// <summary>
        /// Callback invocations between commits; zero makes the modulo in Process throw
        /// DivideByZeroException once count is positive.
        /// </summary>
        private int batchSize = 500;

        /// <summary>
        /// Gets or sets the thread priority, which should be used for SnapshotUploader main loop
        /// </summary>
        public ThreadPriority ThreadPriority
        {
            get
            {
                return this.threadPriority;
            }

            set
            {
                this.threadPriority = value;
            }
        }

        /// <summary>
        /// Gets or sets batch size, which is used for batch insert into database
        /// </summary>
        public int BatchSize
        {
            get
            {
                return this.batchSize;
            }

            set
            {
                this.batchSize = value;
            }
        }

        /// <summary>
        /// Processes the enumerator.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        /// <param name="uploader">The inserter.</param>
        public void Process(System.Collections.Generic.IEnumerator<IConfRepObject> enumerator, ISnapshotUploader uploader)
        {
            var count = 0;
            var producerConsumer = new ProducerConsumer<IConfRepObject>(enumerator, delegate(IConfRepObject o)
            {
                // Priority is applied to whichever thread executes the callback; checking first
                // avoids reassigning it on every item.
                if (System.Threading.Thread.CurrentThread.Priority != this.ThreadPriority)
                {
                    System.Threading.Thread.CurrentThread.Priority = this.ThreadPriority;
                }

                // Null objects are neither appended nor counted.
                if (o == null)
                {
                    return;
                }

                uploader.Append(o);
                // count lags appends by one, so with BatchSize 500 the first Commit happens on the
                // 501st object and covers 501 objects; count then resets to 0 and becomes 1, so
                // later commits cover 500 each.
                if (count > 0 && count % this.BatchSize == 0)
                {
                    uploader.Commit();
                    count = 0;
                }

                count++;
            });

            producerConsumer.Run();

            // Any append leaves count positive, so leftovers are flushed; an empty or all-null
            // enumerator commits nothing here.
            if (count > 0)
            {
                uploader.Commit();
            }
        }

        /// <summary>
        /// Processes the enumerator.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        /// <param name="uploader">The inserter.</param>
        public void Process(System.Collections.Generic.IEnumerator<ICollection<HierarchicalData>> enumerator, ISnapshotUploader uploader)
        {
            var count = 0;
            var producerConsumer = new ProducerConsumer<ICollection<HierarchicalData>>(
                enumerator,
                delegate(ICollection<HierarchicalData> batch)
                    {
                        if (System.Threading.Thread.CurrentThread.Priority != this.ThreadPriority)
                        {
                            System.Threading.Thread.CurrentThread.Priority = this.ThreadPriority;
                        }

                        foreach (var item in batch)
                        {
                            uploader.Append(item);
                        }
                        // count tracks collections, not items, so commits follow roughly BatchSize
                        // collections however large each is.
                        if (count > 0 && count % this.BatchSize == 0)
                        {
                            uploader.Commit();
                            count = 0;
                        }

                        count++;
                    });

            producerConsumer.Run();

            if (count > 0)
            {
                uploader.Commit();
            }
        }
    }
}
