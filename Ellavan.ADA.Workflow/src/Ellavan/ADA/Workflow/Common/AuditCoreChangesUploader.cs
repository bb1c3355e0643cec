/*
 * Reads changes from a buffer context, converts each into AuditCore nodes and writes them to the
 * audit archive in bulk batches, committing the buffer's bookmark after each written batch. A
 * batch closes at _batchSize nodes or about 50 MiB of buffer input, whichever comes first. The
 * file-based Upload opens a binary buffer on disk and takes the change timestamp from the file
 * name; the buffer overloads use a supplied timestamp or DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.NodeHelpers;
using System.Globalization;
using System.IO;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.Time;
using ChangeMetadata = Ellavan.ADA.Common.NodeHelpers.ChangeMetadata;

namespace Ellavan.ADA.Workflow.Common
{
    public class AuditCoreChangesUploader<T> where T : IChange
    {
        private readonly IChangeToNodeConverter _converter;
        /// <summary>
        /// Upper bound on nodes per archive write; converted nodes beyond it are carried into the
        /// next batch.
        /// </summary>
        private readonly int _batchSize;
        /// <summary>
        /// Upper bound, in bytes of buffer input, on one batch, measured by how far the bookmark
        /// position moves.
        /// </summary>
        private readonly long _batchMemoryLimit;
        private readonly ICancellationToken _token;
        private readonly INodeHandler _nodeHandler;
        private readonly IExecutor _executor;

        public AuditCoreChangesUploader(IChangeToNodeConverter converter, int batchSize = 100, ICancellationToken token = null, INodeHandler nodeHandler = null, IExecutor executor = null)
        {
            _converter = converter;
            // Zero or negative batch sizes fall back to 100.
            _batchSize = batchSize > 0 ? batchSize : 100;
            _token = token;
            _nodeHandler = nodeHandler;
            _executor = executor;
            _batchMemoryLimit = 50 * 1024 * 1024;
        }

        public void Upload(string fileName, string contextName, Session session)
        {
            Trace.TraceInformation(@"Uploading changes from  file {0}...", fileName);

            // Opens the file as a binary buffer; it is cleared afterwards only if the whole upload
            // returned without throwing.
            IBuffer<T> buffer =
                new CachedBinaryBuffer<T>(fileName, new ADCRDeserializationBinder());
            Trace.TraceInformation(@"Selecting timestamp from file Buffer name {0}...", fileName);
            var timestamp = GetDateTimeRetrospectively(fileName);
            Upload(buffer, contextName, session, timestamp);
            buffer.Clear();
            Trace.TraceInformation(@"Finished processing file {0}.", fileName);
        }

        public void Upload(IBuffer<T> buffer, string contextName, Session session)
        {
            Upload(buffer, contextName, session, DateTime.MinValue);
        }

        public void Upload(IBuffer<T> buffer, string contextName, Session session, DateTime timestamp)
        {
            Trace.TraceInformation(@"Uploading changes...");

            // The buffer context is disposed even if the upload throws, leaving any batches
            // already committed in place.
            using (var bufferContext = buffer.CreateBufferContext(contextName))
            {
                UploadToAuditCore(bufferContext, session, timestamp);
            }
            Trace.TraceInformation(@" Upload complete.");
        }

        private void UploadToAuditCore(IBufferContext<T> bufferContext, Session session, DateTime timestamp)
        {
            Ellavan.Common.Services.IO.Bookmark lastCommittedBookmark = null;
            Ellavan.Common.Services.IO.Bookmark lastBookmark = null;
            var currentBatchMemoryConsumption = 0L;
            // Position of the previous item's bookmark, kept across batches so each item's size is
            // the gap between consecutive positions.
            var lastObjectPosition = 0L;

            var nodesToUpload =
                new List<IACNode>(_batchSize);
            if (!bufferContext.EndOfContext)
            {
                try
                {
                    Trace.TraceInformation(@" Reading change...");
                    var metadata = new ChangeMetadata
                    {
                        AuditSystemGuid = session.AuditSystem,
                        ManagedObjectGuid = session.ManagedObject,
                        ManagedObjectDisplayName = session.ManagedObjectName,
                        AuditItemType = session.AuditItemType,
                        AuditItemValue = session.AuditItemValue,
                        Timestamp = timestamp
                    };

                    while (!bufferContext.EndOfContext)
                    {
                        // Both bookmarks are reset per batch, so a commit only covers items read
                        // in this batch.
                        lastBookmark = null;
                        lastCommittedBookmark = null;

                        // Reading stops at end of input, at _batchSize nodes or at the memory
                        // limit; a change can convert to several nodes, so the count can overshoot
                        // _batchSize.
                        while (!bufferContext.EndOfContext &&
                               (nodesToUpload.Count < _batchSize && currentBatchMemoryConsumption < _batchMemoryLimit))
                        {
                            CancellationToken.ThrowIfCancellationRequested(_token);
                            TraceHelper.TraceVerbose(@"Reading buffer random.....");
                            var item = bufferContext.Read();
                            var change = item.Item;
                            // A null change adds no nodes, but its bookmark still advances and is
                            // committed with the batch.
                            if (change != null)
                            {
                                TraceHelper.TraceVerbose("Reading buffer Complete..");
                                nodesToUpload.AddRange(_converter.Convert(change, metadata));
                                TraceHelper.TraceVerbose(@" received {0} number of nodes . Converted to Node.", nodesToUpload.Count);
                            }
                            lastBookmark = item.Bookmark;
                            TraceHelper.TraceVerbose(@"Processing buffer position: {0}", lastBookmark.Position);

                            // Size estimate for this item: bookmark positions 1000 and then 1600
                            // add 600 bytes to the batch.
                            currentBatchMemoryConsumption += (lastBookmark.Position - lastObjectPosition);
                            // Only items whose nodes all fit in the batch are committable: with
                            // _batchSize 100, 98 queued nodes and a change yielding 5, the count
                            // reaches 103, so the bookmark stays at the previous item and the 3
                            // extra nodes wait.
                            if (nodesToUpload.Count <= _batchSize)
                            {
                                lastCommittedBookmark = lastBookmark;
                            }
                            lastObjectPosition = lastBookmark.Position;

                        }
                        if (_nodeHandler != null)
                        {
                            // The optional handler receives the whole pending list, including
                            // nodes carried over from the previous batch.
                            _nodeHandler.Process(nodesToUpload);
                        }

                        CancellationToken.ThrowIfCancellationRequested(_token);
                        var elementsToUploadCount = nodesToUpload.Count < _batchSize ? nodesToUpload.Count : _batchSize;
                        TraceHelper.TraceVerbose(@"Uploading batch of {0} nodes", elementsToUploadCount);
                        if (elementsToUploadCount > 0)
                        {
                            TraceHelper.TraceVerbose(@"Sending to AuditCore");
                            Upload(nodesToUpload, elementsToUploadCount);

                            // The commit happens only after the write returns, so an exception
                            // from the write leaves these items uncommitted.
                            if (lastCommittedBookmark != null)
                            {
                                TraceHelper.TraceVerbose(@"Committing to AuditCore");
                                bufferContext.Commit(lastCommittedBookmark);
                            }
                        }
                        currentBatchMemoryConsumption = 0;
                        // At end of input, nodes left over from an overshoot are written as a
                        // final batch and the last item's bookmark is committed, covering the item
                        // held back above.
                        if ((nodesToUpload.Count > 0 && bufferContext.EndOfContext))
                        {
                            TraceHelper.TraceVerbose(@"Last Batch");
                            if (lastBookmark != null)
                            {
                                TraceHelper.TraceVerbose(@"Committing to AuditCore");
                                Upload(nodesToUpload, nodesToUpload.Count);
                                bufferContext.Commit(lastBookmark);
                            }
                        }
                    }
                }
                finally
                {
                    // Disposes nodes still queued when the loop ends, throws or is cancelled;
                    // nodes already written were removed from the list.
                    DisposeNodes(nodesToUpload);
                }
            }
        }

        private void Upload(List<IACNode> nodesToUpload, int batchSize)
        {
            // Writes and disposes the first batchSize nodes, then removes them so the list holds
            // only the carried-over rest and the final disposal does not touch them again.
            var nodes = nodesToUpload.GetRange(0, batchSize);

            Upload(nodes);

            DisposeNodes(nodes);

            nodesToUpload.RemoveRange(0, batchSize);
        }

        private void Upload(IEnumerable<IACNode> nodes)
        {
            // Both lambdas capture these locals, so the writer and container created in the first
            // step are the ones written in the second.
            IAuditArchiveGenericWriter auditArchiveWriter = null;
            IACNode records = null;

            if (_executor != null)
            {
                // With an executor, building the bulk container and writing it each run through it
                // as separate calls.
                _executor.Execute(() =>
                {
                    auditArchiveWriter = AuditArchiveWriterFactory.GetInstance();
                    records = ((IAuditArchiveBulkContainerFactory)auditArchiveWriter).MakeRecordsBulkContainer();
                    foreach (var node in nodes)
                    {
                        records.AddChild(node);
                    }
                });
            }
            else
            {
                auditArchiveWriter = AuditArchiveWriterFactory.GetInstance();
                records = ((IAuditArchiveBulkContainerFactory)auditArchiveWriter).MakeRecordsBulkContainer();
                foreach (var node in nodes)
                {
                    records.AddChild(node);
                }
            }

            if (_executor != null)
            {
                _executor.Execute(() =>
                {
                    ((IAuditArchiveBulkWriter)auditArchiveWriter).PutRecordsBulk(records);
                });
            }
            else
            {
                ((IAuditArchiveBulkWriter)auditArchiveWriter).PutRecordsBulk(records);
            }

            records?.Dispose();
        }

        private static void DisposeNodes(IEnumerable<IACNode> nodes)
        {
            foreach (var node in nodes)
            {
                node.Dispose();
            }

            // Forces a full collection and waits for finalizers after every disposal pass, which
            // happens once per written batch and once at the end.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        private DateTime GetDateTimeRetrospectively(string file)
        {
            try
            {
                // Any exception from parsing is logged as a warning, and DateTime.MinValue is
                // returned instead.
                return GetDateTimeExtraction(file);
            }
            catch (Exception ee)
            {
                Trace.TraceWarning(@"Failed to extract time from file name. Using default timestamp value. Filename: {0}, Exception: {1}", file, ee);
            }
            return DateTime.MinValue;
        }
        private DateTime GetDateTimeExtraction(string fileName)
        {
            // Two extensions are stripped, then everything up to the first underscore unless it is
            // the first or last character: a_b.c.d becomes a_b and then b.
            var correctFilename = Path.GetFileNameWithoutExtension(fileName);
            correctFilename = Path.GetFileNameWithoutExtension(correctFilename);
            var firstIndex = correctFilename.IndexOf('_');
            if (firstIndex > 0)
            {
                if (firstIndex + 1 < correctFilename.Length)
                {
                    correctFilename = correctFilename.Substring(firstIndex + 1);
                }
            }
            DateTime uploadingTimestamp;
            string[] legacyFormats =
            {
                @"dd.MM.yyyy_HH.mm.ss.fff"
            };

            // The legacy pattern is tried first and its result marked UTC; other names go to
            // DateTimeFunctions, whose exceptions the caller turns into DateTime.MinValue.
            if (DateTime.TryParseExact(correctFilename, legacyFormats, null, DateTimeStyles.None, out uploadingTimestamp))
            {
                return DateTime.SpecifyKind(uploadingTimestamp, DateTimeKind.Utc);
            }

            var timestamp = DateTimeFunctions.UtcUnderscoreStringToDateTime(correctFilename);

            return timestamp;
        }
    }
}
