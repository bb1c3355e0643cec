/*
 * Resolves the members of many groups concurrently by starting one thread per group, with at most
 * _batchSize threads running at a time. All member requests go through one shared
 * MsGraphBatchingService, which receives the same size together with the wait time in its batching
 * policy. Each resolved group goes to the handler on its worker thread. An exception from a worker
 * is stored, no further groups are started, and the exception is rethrown only after the started
 * threads have been joined.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Ellavan.O365.AzureAd
{
    public class MembershipBatchCollector : IMembershipCollector<Group>
    {
        /// <summary>
        /// Used both as the limit on concurrently running group threads and as the batch size of
        /// the batching service and its policy.
        /// </summary>
        private readonly int _batchSize;
        /// <summary>
        /// Passed only to the BatchingPolicy of the batching service.
        /// </summary>
        private readonly TimeSpan _batchWaitTime;

        /// <summary>
        /// Invoked on worker threads after a group's members are resolved, so several calls can run
        /// at the same time.
        /// </summary>
        private readonly Action<Group> _handler;

        public MembershipBatchCollector(int batchSize, TimeSpan batchWaitTime, Action<Group> handler)
        {
            _batchSize = batchSize;
            _batchWaitTime = batchWaitTime;
            _handler = handler;
        }

        public void Collect(IGraphApiConnection connection, IEnumerable<Group> groups)
        {
            using (var batchingService = new MsGraphBatchingService(connection,
                _batchSize,
                    new BatchingPolicy<string, JsonNode>(_batchSize, _batchWaitTime)))
            {
                // The template receives the group id through string.Format in getMembersFunc.
                var queryString = CollectionRelativePathUtils.CreateResourcePathTemplate(
                   new MsGraphGroup().RelativePath,
                    "members", CollectionParserToSecurityPrincipal.MandatoryProperties);

                // Every worker thread calls this, so requests from different groups meet in the
                // same batching service.
                Func<string, JsonNode> getMembersFunc = id =>
                {
                    var requestUri = string.Format(queryString, id);
                    return batchingService.ExecuteBatchGet(requestUri);
                };

                ICollectionParser<SecurityPrincipal> collectionParser = new CollectionParserToSecurityPrincipal();
                var bodyExtractor = new BatchResponseBodyExtractor();
                var collector =
                    new CollectionParserWrapOverExtractor<SecurityPrincipal>(bodyExtractor, collectionParser);

                // Set by any worker that fails; read before each new group starts, after the loop,
                // and after the final joins.
                Exception exceptionThrown = null;

                using (var batchesEnumerator = groups.GetEnumerator())
                {
                    var locker = new object();
                    var threads = new List<Thread>();
                    var requestsAmount = 0;
                    while (batchesEnumerator.MoveNext())
                    {
                        // A failure stops any new groups from being started, and threads already
                        // running are awaited before the throw.
                        if (exceptionThrown != null)
                        {
                            foreach (var running in threads)
                                running.Join();
                            throw exceptionThrown;
                        }
                        lock (locker)
                        {
                            // Throttles starting: with a batch size of 5, a sixth group waits here
                            // until a finishing worker decrements the count and pulses.
                            if (requestsAmount >= _batchSize)
                                Monitor.Wait(locker);

                            // Copied into a local so the thread works on this group and not on
                            // whatever the enumerator holds later.
                            var current = batchesEnumerator.Current;

                            var thread = new Thread(() =>
                            {
                                try
                                {
                                    using (var resolver = new MsGraphMembershipResolverToSecurityPrincipal(getMembersFunc, collector))
                                    {
                                        resolver.Resolve(current);
                                    }

                                    _handler(current);
                                }
                                catch (Exception exception)
                                {
                                    exceptionThrown = exception;
                                    Trace.TraceError(string.Format(AzureADResources.ErrorProcessingGroup,exception));
                                }

                                // Runs after both success and failure, so a slot is always freed
                                // and a starter waiting in Monitor.Wait is woken.
                                lock (locker)
                                {
                                    requestsAmount--;
                                    Monitor.PulseAll(locker);
                                }
                            });
                            threads.Add(thread);
                            // The count is raised under the same lock, before the thread starts,
                            // so the thread's own decrement always comes after it.
                            requestsAmount++;
                            thread.Start();
                        }
                    }

                    // Catches failures that happened after the last group was started.
                    if (exceptionThrown != null)
                    {
                        foreach (var running in threads)
                            running.Join();
                        throw exceptionThrown;
                    }

                    Trace.TraceInformation(AzureADResources.WaitingResultsFromThreads);
                    foreach (var thread in threads)
                        thread.Join();
                    Trace.TraceInformation(AzureADResources.BatchResultsSuccessfullyProceeded);

                    // A failure that happens while the remaining threads are being joined is still
                    // rethrown here.
                    if (exceptionThrown != null)
                        throw exceptionThrown;
                }
            }
        }
    }
}
