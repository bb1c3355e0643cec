/*
 * Funnels single Graph GET requests from many caller threads into one background worker, which
 * sends them as batches. Each caller enqueues an item carrying a callback, then blocks on an event
 * until the worker hands back a response or an exception. The worker loops under the queue lock
 * and asks the policy whether the queued items should go now. When the policy agrees, up to
 * batchSize items are dequeued and each is tagged with a new Guid. They are sent as one batch, and
 * each caller is answered by matching its Guid to a response id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Service for batching of microsoft graph requests
    /// </summary>
    public class MsGraphBatchingService : IDisposable
    {
        private readonly MsGraphBatcher mBatcher;
        /// <summary>
        /// Upper bound per batch: with batchSize 20, a queue of 45 sends 20 and leaves 25 for later
        /// passes, while a queue of 7 sends all 7.
        /// </summary>
        private readonly int mBatchSize;
        private readonly Queue<BatchingExecutionItem<string, JsonNode>> mExecutionQueue = new Queue<BatchingExecutionItem<string, JsonNode>>();
        private Thread mBatchExecutionThread;
        /// <summary>
        /// Volatile so the worker sees the write from Dispose without taking the lock.
        /// </summary>
        private volatile bool mDisposed;
        private readonly IBatchingPolicy<string, JsonNode> mBatchingPolicy;

        /// <summary>
        /// Construct batching service
        /// </summary>
        public MsGraphBatchingService(IGraphApiConnection msGraphConn, int batchSize, IBatchingPolicy<string, JsonNode> batchingPolicy)
        {
            mBatcher = new MsGraphBatcher(msGraphConn);
            mBatchSize = batchSize;
            mBatchingPolicy = batchingPolicy;
        }

        /// <summary>
        /// Make request to Ms Graph API and wait result. If execution policy decides to batch queued requests, they
        /// will be executed first, than current request, on the same thread
        /// </summary>
        /// <param name="request">Ms Graph Api request</param>
        /// <returns>Json response</returns>
        public JsonNode ExecuteBatchGet(string request)
        {
            // These locals are written by the callback on the worker thread; Set before WaitOne
            // returns orders those writes before the reads below.
            JsonNode response = null;
            Exception callbackException = null;

            // The worker is created on the first request, so constructing the service starts no
            // thread.
            InitExecutionThread();

            using var waitEvent = new ManualResetEvent(false);
            var batchItem = new BatchingExecutionItem<string, JsonNode>(
                request,
                (resp, ex) =>
                {
                    response = resp;
                    callbackException = ex;
                    waitEvent.Set();
                });

            // The worker holds this same lock during a batch, so enqueueing waits until the batch
            // finishes.
            lock (mExecutionQueue)
            {
                mExecutionQueue.Enqueue(batchItem);
            }

            waitEvent.WaitOne();

            if (callbackException != null)
            {
                throw callbackException;
            }

            // Null here means the batch reply had no entry with this request's id.
            return response;
        }

        private void InitExecutionThread()
        {
            // The unlocked test avoids taking the lock on every call. The second test inside the
            // lock stops two threads from both starting a worker.
            if(mBatchExecutionThread == null)
            {
                lock (mExecutionQueue)
                {
                    if(mBatchExecutionThread == null)
                    {
                        mBatchExecutionThread = new Thread(ExecuteEnqueued) { IsBackground = true };
                        mBatchExecutionThread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Loops until disposed, holding the queue lock while the policy decides and the batch runs, so new
        /// requests cannot enqueue during a batch.
        /// </summary>
        private void ExecuteEnqueued()
        {
            // Passes follow each other with no wait, so the policy's Check alone decides when a
            // batch is sent.
            while(!mDisposed)
            {
                lock (mExecutionQueue)
                {
                    try
                    {
                        //decide to execute
                        if(mBatchingPolicy.Check(mExecutionQueue))
                        {
                            //execute
                            Execute(mExecutionQueue, mBatcher, mBatchSize);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError("MsGraphBatchingService. Executor thread exception {0}", ex.ToString());

                        try
                        {
                            // The count is read once, so the loop drains exactly the items that
                            // were queued when the failure occurred.
                            for (int i = 0, count = mExecutionQueue.Count; i < count; i++)
                            {
                                var batchItemToFail = mExecutionQueue.Dequeue();
                                batchItemToFail.Callback(null, ex);
                            }
                        }
                        catch(Exception innerEx)
                        {
                            // unexpected here, but anyway...
                            System.Diagnostics.Trace.TraceError("MsGraphBatchingService. Executor thread exception {0}", innerEx.ToString());
                        }
                    }
                }
            }
        }

        private static void Execute(Queue<BatchingExecutionItem<string, JsonNode>> queue, MsGraphBatcher batcher, int batchSize)
        {
            int count = queue.Count;
            int packetSize = count < batchSize ? count : batchSize;
            var packet = new Dictionary<Guid, BatchingExecutionItem<string, JsonNode>>();
            for (int i = 0; i < packetSize; i++)
            {
                var item = queue.Dequeue();
                // The new Guid becomes the batch RequestId and is the only link between a response
                // and its waiting caller.
                packet.Add(Guid.NewGuid(), item);
            }

            try
            {
                Execute(packet, batcher, batchSize);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("MsGraphBatchingService. Batch execution exception {0}", ex.ToString());
                // Any failure in building, sending or answering the batch fails every item in this
                // packet. These items were already dequeued, so the outer handler never sees them.
                foreach (var item in packet.Values)
                {
                    item.Callback(null, ex);
                }
            }
        }

        private static void Execute(Dictionary<Guid, BatchingExecutionItem<string, JsonNode>> packet, MsGraphBatcher batcher, int batchSize)
        {
            var requestsList = new List<BatchRequest>();
            foreach (var ent in packet)
            {
                requestsList.Add(new BatchRequest(ent.Key, ent.Value.Request, true));
            }

            // Two responses with the same RequestId make ToDictionary throw, and the whole packet
            // then fails through the caller's catch.
            var responses = batcher.ExecuteBatchGet(requestsList).ToDictionary(r => r.Request.RequestId);

            foreach (var ent in packet)
            {
                if (responses.TryGetValue(ent.Key, out var batchResponse))
                {
                    ent.Value.Callback(batchResponse.OriginalResponse, null);
                }
                else
                {
                    // An unmatched request gets no response and no error, so its caller receives
                    // null instead of an exception.
                    ent.Value.Callback(null, null);
                }
            }
        }

        public void Dispose()
        {
            // Only the flag is set; the worker checks it at the top of its loop, so it first
            // finishes the current pass.
            mDisposed = true;
        }
    }
}
