/*
 * Reads items from a bookmark-based batch, turns them into AuditCore nodes and writes them to the
 * audit archive in bulk chunks, committing the reader's bookmark after each chunk is written.
 * Items go through the supplied converter, or, without one, are taken as nodes directly and
 * stamped with the session's attributes. A chunk closes at batchSize nodes, at about 50 MiB of
 * consumed stream, or at the end of the reader. The public Upload drives the loop. The private
 * overloads slice the pending list, fill a bulk container and hand it to the writer, optionally
 * through the executor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.Auditing.Workflow
{
    using Common.Services;
    using Common.Services.IO;
    using Common.Services.Threading;
    using AuditCore;

    /// <summary>
    /// Sends changes to the AuditCore central database
    /// </summary>
    public class AuditCoreChangesUploader<T>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditCoreChangesUploader{T}"/> class.
        /// </summary>
        /// <param name="converter">Converter of input data to AuditCore's nodes.</param>
        /// <param name="batchSize">Count of changes per call of IAuditArchiveBulkWriter.PutRecordsBulk() method.</param>
        public AuditCoreChangesUploader(
                IAuditDataToNodeConverter<T> converter, 
                int batchSize = 100,
                ICancellationToken token = null,
                IExecutor executor = null)
        {
            // The converter may be null; Upload then keeps only items that already are IACNode.
            this.converter = converter;
            // A zero or negative size falls back to 100, so 0 and -5 both give 100.
            this.batchSize = batchSize > 0 ? batchSize : 100;
            cancellationToken = token;
            this.executor = executor;
            // 50 * 1024 * 1024 = 52,428,800; this caps the stream span read per chunk, measured as
            // bookmark position deltas.
            maxAccumulatedSize = 50 * 1024 * 1024;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Uploads the specified batch.
        /// </summary>
        /// <param name="batch">Checkpoint-based batch.</param>
        public void Upload(IBookmarkBasedBatch<T> batch, Session session)
        {
            Trace.TraceInformation("Entered AuditCoreChangesUploader::Upload");

            // Pending nodes persist across passes of the outer loop; nodes beyond a chunk carry
            // over into the next one.
            var nodes = new List<IACNode>(batchSize);
            var reader = batch.BatchReader;
            // An already exhausted reader leads to no upload and no commit.
            if (!reader.EndOfContext)
            {
                try
                {
                    Trace.TraceInformation("Preparing change metadata for the batch");

                    ChangeMetadata metadata;

                    {
                        // MembershipAccountId and ObjectMembershipId stay at their defaults.
                        var temp = new ChangeMetadata
                        {
                            AuditSystemGuid = session.AuditSystem,
                            ManagedObjectGuid = session.ManagedObject,
                            ManagedObjectDisplayName = session.ManagedObjectName,
                            AuditItemType = session.AuditItemType,
                            AuditItemValue = session.AuditItemValue
                        };
                        metadata = temp;
                    }

                    long accumulatedSize = 0;

                    // Not reset between passes, so the deltas chain across the whole batch.
                    long lastPosition = 0;

                    do
                    {
                        Bookmark bookmark = null;
                        Bookmark commitBookmark = null;

                        while (!reader.EndOfContext && nodes.Count < batchSize && accumulatedSize < maxAccumulatedSize)
                        {
                            // Checked before every read, so a cancellation leaves every item after
                            // the last committed bookmark uncommitted.
                            CancellationToken.ThrowIfCancellationRequested(cancellationToken);

                            TraceHelper.TraceVerbose("Reading 1 item");
                            var readItem = reader.Read();
                            var item = readItem.Item;

                            // A null item adds no nodes, but its bookmark still advances and can
                            // be committed past it.
                            if ((object)item != null)
                            {
                                if (converter != null)
                                {
                                    TraceHelper.TraceVerbose("Converting item to IAuditNodes");
                                    nodes.AddRange(converter.Convert(item, metadata));
                                    TraceHelper.TraceVerbose("Converted {0} activity records", nodes.Count.ToString());
                                }
                                else
                                {
                                    // Without a converter, a non-node item is dropped while its
                                    // bookmark still advances.
                                    if (item is IACNode)
                                    {
                                        var node = item as IACNode;
                                        node.SetAttribute("AuditSystem", metadata.AuditSystemGuid);
                                        node.SetAttribute("ManagedObjectId", metadata.ManagedObjectGuid);
                                        node.SetAttribute("MonitoredObject", metadata.ManagedObjectDisplayName);
                                        node.SetAttribute("ItemType", metadata.AuditItemType);
                                        node.SetAttribute("ItemValue", metadata.AuditItemValue);
                                        nodes.Add(node);
                                    }
                                }
                            }

                            bookmark = readItem.Bookmark;

                            TraceHelper.TraceVerbose("Item stream position: {0}", bookmark.Position);
                            // For example, positions 1000 then 1600 add 600 bytes to the running
                            // size.
                            accumulatedSize += (bookmark.Position - lastPosition);
                            // One item can yield several nodes. With batchSize 100 and 3 nodes per
                            // item, item 33 reaches 99 nodes and becomes the commit point, item 34
                            // reaches 102, so only item 33's bookmark is committed after the first
                            // 100 nodes are sent.
                            if (nodes.Count <= batchSize)
                                commitBookmark = bookmark;
                            lastPosition = bookmark.Position;
                        }

                        CancellationToken.ThrowIfCancellationRequested(cancellationToken);

                        // Takes min(count, batchSize), so a surplus such as the 2 extra nodes
                        // stays pending.
                        int itemsToSend = nodes.Count < batchSize ? nodes.Count : batchSize;
                        TraceHelper.TraceVerbose("Preparing {0} items for upload", itemsToSend);

                        if (itemsToSend > 0)
                        {
                            TraceHelper.TraceVerbose("Uploading next item...");
                            Upload(nodes, itemsToSend);

                            // Stays null when no item in this pass ended within batchSize; the
                            // chunk is then sent without a commit.
                            if (commitBookmark != null)
                            {
                                TraceHelper.TraceVerbose("Batch uploaded, committing...");
                                reader.Commit(commitBookmark);
                            }
                        }

                        // Only the size is reset, so nodes carried over do not count toward the
                        // next pass's cap.
                        accumulatedSize = 0;

                        // At the end of the reader, every remaining node goes out in one call of
                        // whatever size, and the last read bookmark is committed.
                        if (nodes.Count > 0 && reader.EndOfContext)
                        {
                            TraceHelper.TraceVerbose("End of context is reached, uploading the data and committing...");
                            // The bookmark is null when the inner loop read nothing in this pass,
                            // and then nothing is sent here.
                            if (bookmark != null)
                            {
                                TraceHelper.TraceVerbose("Batch uploaded, committing...");
                                Upload(nodes, nodes.Count);
                                reader.Commit(bookmark);
                            }
                        }
                    }
                    while (!reader.EndOfContext);
                }
                finally
                {
                    // Runs on success, exception or cancellation, disposing whatever nodes are
                    // still pending.
                    DisposeItems(nodes);
                }
            }

            Trace.TraceInformation("Exit from AuditCoreChangesUploader::Upload");
        }

        private void Upload(List<IACNode> nodes, int batchSize)
        {
            // The chunk is copied and then removed from the front, so the remaining nodes keep
            // their order for the next chunk.
            var range = nodes.GetRange(0, batchSize);
            nodes.RemoveRange(0, batchSize);
            Upload(range);
            DisposeItems(range);
        }

        void Upload(IEnumerable<IACNode> nodes)
        {
            // The instance must implement both bulk interfaces named here, or the casts below
            // throw InvalidCastException.
            IAuditArchiveGenericWriter writerGeneric = null; // IAuditArchiveBulkWriter, IAuditArchiveBulkContainerFactory
            IACNode bulk = null;

            if (executor != null)
            {
                // The writer and container are assigned inside this delegate and read afterwards,
                // so the code relies on Execute having run it before returning.
                executor.Execute(() =>
                    {
                        writerGeneric = AuditArchiveWriterFactory.GetInstance();
                        bulk = ((IAuditArchiveBulkContainerFactory)writerGeneric).MakeRecordsBulkContainer();
                        foreach (var node in nodes)
                        {
                            bulk.AddChild(node);
                        }
                    });
            }
            else
            {
                writerGeneric = AuditArchiveWriterFactory.GetInstance();
                bulk = ((IAuditArchiveBulkContainerFactory)writerGeneric).MakeRecordsBulkContainer();
                foreach (var node in nodes)
                {
                    bulk.AddChild(node);
                }
            }

            if (executor != null)
            {
                executor.Execute(() => ((IAuditArchiveBulkWriter)writerGeneric).PutRecordsBulk(bulk));
            }
            else
            {
                ((IAuditArchiveBulkWriter)writerGeneric).PutRecordsBulk(bulk);
            }

            ((IDisposable)bulk)?.Dispose();
        }

        /// <summary>
        /// Every node must be IDisposable for the cast below to succeed; the list is cleared so the
        /// caller's list ends up empty.
        /// </summary>
        private static void DisposeItems(List<IACNode> nodes)
        {
            foreach (var node in nodes)
            {
                ((IDisposable)node).Dispose();
            }

            nodes.Clear();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion Methods

        #region Fields

        readonly IAuditDataToNodeConverter<T> converter;
        readonly int batchSize;
        readonly long maxAccumulatedSize;

        readonly ICancellationToken cancellationToken;
        readonly IExecutor executor;

        #endregion Fields
    }
}
