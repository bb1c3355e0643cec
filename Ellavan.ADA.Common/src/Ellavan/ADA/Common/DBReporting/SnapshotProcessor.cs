/*
 * Reads a text snapshot line by line and loads the objects it describes through an
 * ISnapshotUploader, with the reading thread and the uploading work running side by side. Both
 * public overloads open a reader, over a compressed file or a FileStream, and hand it to the
 * TextReader overload. That overload parses each line into an ADObject and converts it with the
 * given ISnapshotToDbProcessor. It collects the results and posts them in batches to the
 * synchronization context it captured. The two sides share an AutoResetEvent, an upload counter
 * and an exception slot, so only one posted batch runs at a time and a worker failure stops the
 * reader.
 */
using Ellavan.ADA.Common.IO;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.DBReporting
{
    /// <summary>
    /// Default reader used for reading from files
    /// </summary>
    public class SnapshotProcessor
    {
        /// <summary>
        /// Number of appended objects between two Commit calls on the uploader, counted across all
        /// posted batches.
        /// </summary>
        private readonly int _batchSize;
        /// <summary>
        /// Most converted objects the reading thread holds while a posted batch is still running;
        /// at this count the reader blocks instead of reading on.
        /// </summary>
        private readonly int _intermediateBatchSize;
        /// <summary>
        /// Priority given to the thread that runs each posted batch.
        /// </summary>
        private readonly ThreadPriority _threadPriority;

        /// <summary>
        /// Constructor for class SnapshotProcessor
        /// </summary>
        /// <param name="batchSize">If specifies each batch that contain specified number of object will be inserted to the database</param>
        public SnapshotProcessor(ThreadPriority threadPriority,  int batchSize = 500, int intermediateBatchSize = 500)
        {
            // Both sizes default to 500; a batch size of zero would make the modulo checks in the
            // upload loop divide by zero.
            _threadPriority = threadPriority;
            _batchSize = batchSize;
            _intermediateBatchSize = intermediateBatchSize;
        }

        /// <summary>
        /// Snapshot will be processed
        /// </summary>
        public void SnapshotToDatabase(string path, string domain, IConfRepSession session, ISnapshotUploader snapshotUploader, ISnapshotToDbProcessor processor, ICancellationToken cancellationToken = null)
        {

            CompressedFile compressedFile = new CompressedFile(path);

            using (StreamReader streamReader = compressedFile.BeginUsingStreamReader())
            {
                // Peek returns -1 when nothing can be read, so an empty snapshot is only logged
                // and nothing is uploaded.
                if (streamReader.Peek() < 0)
                {
                    Trace.TraceError("Alternative snapshot file {0} is empty", path);
                    return;
                }

                SnapshotToDatabase(session, streamReader, domain, snapshotUploader, processor, cancellationToken);
            }
        }

        /// <summary>
        /// Snapshot Processing from stream
        /// </summary>
        public void SnapshotToDatabase(FileStream fileStream, string domain, IConfRepSession session, ISnapshotUploader snapshotUploader, ISnapshotToDbProcessor processor, ICancellationToken cancellationToken = null)
        {
            // The encoding is detected from the stream, byte order marks are also honoured, and
            // the reader uses a 1024-character buffer.
            using (StreamReader streamReader = new StreamReader(new NonDisposableStreamWrapper(fileStream), FileStreamHelper.DetectEncoding(fileStream), true, 1024))
            {
                SnapshotToDatabase(session, streamReader, domain, snapshotUploader, processor, cancellationToken);
            }
        }

        public void SnapshotToDatabase(IConfRepSession session, TextReader streamReader, string domain, ISnapshotUploader snapshotUploader, ISnapshotToDbProcessor processor, ICancellationToken cancellationToken = null)
        {
            // This captures the caller's priority, which is only logged; the worker's priority
            // comes from _threadPriority.
            ThreadPriority priority = Thread.CurrentThread.Priority;


            Trace.TraceInformation("Snapshot to database processing started, SaveInThread: " + priority);

            Exception threadExceptonHolder = null;

            // Starts signalled, so the first converted object can be posted at once; a successful
            // WaitOne resets it and the worker's finally sets it again, keeping one batch in
            // flight.
            AutoResetEvent each10000 = new AutoResetEvent(true);

			// Post runs delegates on the SynchronizationContext current at this point; with no
			// context set, the default one queues them to the thread pool.
			AsyncOperation asyncOperation = AsyncOperationManager.CreateOperation(null);
			// The first line is discarded, and parsing starts with the second.
			streamReader.ReadLine();
            var tempString = streamReader.ReadLine();
            Trace.TraceInformation("First string has been read");
            var objectHolder = new List<IConfRepObject>();

            int objectsUploaded = 0;
            while (tempString != null)
            {
                // Cancellation is checked once per line, before that line is parsed.
                cancellationToken?.ThrowIfCancellationRequested();

                if (threadExceptonHolder != null)
                {
                    throw threadExceptonHolder;
                }

                // The line and the domain are parsed into an ADObject; when the processor returns
                // null, for example for an omitted object, the line adds nothing.
                ADObject adO = new ADObject(tempString, domain);
                adO.FillFields();
                IConfRepObject convertedObject = processor.GetADObject(adO);

                if (convertedObject != null)
                {
                    objectHolder.Add(convertedObject);

                    convertedObject.Session = session;
                    // While the worker is idle, any pending objects are posted, even a single one.
                    // While it is busy, the zero timeout fails and objects pile up. When the count
                    // reaches _intermediateBatchSize (500 means 1 through 499 pass, 500 waits), -1
                    // blocks until the batch finishes. The count therefore never goes past that
                    // size.
                    int timeOut = objectHolder.Count == _intermediateBatchSize ? -1 : 0;
                    if (each10000.WaitOne(timeOut))
                    {
                        if (threadExceptonHolder != null)
                        {
                            throw new Exception(@"File processing is not successful. Message:" + threadExceptonHolder.Message, threadExceptonHolder);
                        }
                        // The worker gets its own copy, so the reader can clear and refill
                        // objectHolder while the batch runs.
                        var workingList = new List<IConfRepObject>(objectHolder);
                        objectHolder.Clear();
                        asyncOperation.Post(delegate (object o)
                        {
                            try
                            {
                                if (Thread.CurrentThread.Priority != _threadPriority)
                                {
                                    Thread.CurrentThread.Priority = _threadPriority;
                                }

                                foreach (var confRepObject in workingList)
                                {
                                    snapshotUploader.Append(confRepObject);

                                    // Only the worker touches this counter, and the event wait
                                    // orders successive batches. With a batch size of 500, Commit
                                    // runs after the 500th and the 1000th append, whichever posted
                                    // batch they fall in.
                                    objectsUploaded++;

                                    if (objectsUploaded % _batchSize == 0)
                                    {
                                        snapshotUploader.Commit();
                                    }
                                }
                            }
                            catch (Exception snapshotException)
                            {
                                // The failure is stored rather than thrown on the worker thread;
                                // the reader rethrows it, wrapped, on its next check.
                                threadExceptonHolder = snapshotException;
                            }
                            finally
                            {
                                each10000.Set();
                            }
                        }, null);
                    }
                    // This check also catches a failure from a batch that ended while the reader
                    // was not waiting on the event.
                    if (threadExceptonHolder != null)
                    {
                        throw new Exception(@"File processing is not successful. Message:" + threadExceptonHolder.Message, threadExceptonHolder);
                    }

                }

                tempString = streamReader.ReadLine();
            }

            //Wait while last data will be send to dedicated thread
            each10000.WaitOne();

            // The finally leaves the event signalled again after the final wait has consumed it.
            try
            {
                if (threadExceptonHolder != null)
                {
                    throw new Exception(@"File processing is not successful. Message:" + threadExceptonHolder.Message, threadExceptonHolder);
                }

                //If the latest BULK command was not executed because objectsUploaded % _batchSize != 0
                if (objectsUploaded % _batchSize != 0)
                    snapshotUploader.Commit();
                //If something was left in the local memory to execute in main thread - sending to DB
                if (objectHolder.Count > 0)
                {
                    // These are objects converted while the last batch was running and never
                    // posted; they are appended and committed on the calling thread, and the
                    // counter is not increased for them.
                    objectHolder.ForEach(snapshotUploader.Append);
                    snapshotUploader.Commit();
                }
            }
            finally
            {
                each10000.Set();
            }
        }
    }
}
