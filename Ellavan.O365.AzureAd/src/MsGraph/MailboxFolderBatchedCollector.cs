/*
 * Collects mail folders for a sequence of mailboxes. It runs one MailboxFolderBatchTask per
 * mailbox and sends all of their pending requests together as Graph batches. The constructor picks
 * a batch error policy from the settings and builds the batcher once. Collect is a lazy iterator.
 * Each pass tops up the active tasks to the page size, gathers every task's next commands into one
 * batch, and runs it under a global retry. It then routes each response back by request id, yields
 * the folders of tasks that had nothing left to send, and drops those tasks.
 */
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RetryExecutionPolicy = Ellavan.Common.AzureApi.RetryExecutionPolicy;

namespace Ellavan.O365.AzureAd.MsGraph
{
    public class MailboxFolderBatchedCollector
    {
        private readonly IGraphApiConnection connection;
        private readonly MailFoldersCollectionSettings settings;
        private readonly int mailboxesPackageSize;
        private readonly VelleNoGraphBatcher collector;
        private readonly IFilter<MailboxFolder> filter;
        public MailboxFolderBatchedCollector(IGraphApiConnection connection, MailFoldersCollectionSettings settings,
            IFilter<MailboxFolder> filter = null)
        {
            this.connection = connection;
            this.settings = settings;
            this.filter = filter;
            mailboxesPackageSize = this.settings.MailboxesPageSize;
            var commonPolicySettings = new BatcherPolicySettings()
            {
                ErrorRetryCount = this.settings.BatchingErrorRetryCount,
                NextLinkWaitTime = this.settings.BatchingNextPageWaitTime,
                MandatoryWaitTime = this.settings.BatchingMandatoryWaitTime
            };
            IBatcherErrorPolicy batchErrorPolicy;
            // With BatchingEnsureRetryAfterTime set, the retry-after policy also gets
            // BatchingMinimumRetryAfterTime; otherwise the default policy uses only the common
            // settings.
            if (this.settings.BatchingEnsureRetryAfterTime)
            {
                batchErrorPolicy = new RetryAfterBatcherPolicy(commonPolicySettings,
                    this.settings.BatchingMinimumRetryAfterTime);
            }
            else
            {
                batchErrorPolicy = new DefaultBatcherPolicy(commonPolicySettings);
            }
            collector = new MsGraphPaginatedBatcher(connection, this.settings.MsGraphBatchSize, batchErrorPolicy, null);
        }

        public IEnumerable<MailboxFolder> Collect(IEnumerable<Guid> mailboxes)
        {
            int requestNumber = 0;
            IEnumerator<Guid> list = mailboxes.GetEnumerator();
            // hasNext turns true once the enumerator is exhausted; the outer loop ends only when
            // that has happened and no task remains.
            bool hasNext = false;
            Dictionary<Guid, MailboxFolderBatchTask> collectors = new Dictionary<Guid, MailboxFolderBatchTask>();

            //If mailbox collectors are not empty we must continue delta processing.
            while (!hasNext || collectors.Any())
            {
                //Firstly fill collectors and init delta
                while (collectors.Count < mailboxesPackageSize && !hasNext)
                {
                    // Adds mailboxes until mailboxesPackageSize tasks are active. For example,
                    // with a size of 2 and mailboxes A, B, C, the first pass starts A and B, and C
                    // starts only after one of them is removed.
                    hasNext = !list.MoveNext();
                    if (hasNext)
                    {
                        break;
                    }

                    var guid = list.Current;
                    var collectorItem = new MailboxFolderBatchTask(guid, filter);
                    collectors.Add(guid, collectorItem);
                }

                //Execute mailboxes' collectors
                //The expected result of execution is a new commands for these mailboxes
                //New commands will be processed on another cycle iteration
                Dictionary<Guid, MailboxFolderBatchCommand> requests = new Dictionary<Guid, MailboxFolderBatchCommand>();
                var batchRequests = new List<BatchRequest>();
                // Tasks that return no commands are finished: either their delta chain is
                // complete, or a failed batch left them empty because GetNextCommands had already
                // cleared their queue.
                var temporaryCollectors = new List<Guid>();
                foreach (var item in collectors)
                {
                    var commands = item.Value.GetNextCommands();
                    if (commands != null && commands.Any())
                    {
                        foreach (var command in commands)
                        {
                            var req = command.GetRequest();
                            batchRequests.Add(req);
                            // Keyed by RequestId so each response reaches the command that
                            // produced it; ids must be unique within one pass, or Add throws.
                            requests.Add(req.RequestId, command);
                        }
                    }
                    else
                    {
                        temporaryCollectors.Add(item.Key);
                    }
                }

                requestNumber++;
                if (TraceHelper.TraceLevel == RichTraceLevel.Verbose)
                {
                    System.Diagnostics.Trace.TraceInformation($"Batch request #{requestNumber}. Batch size: {batchRequests.Count}");
                    foreach (var req in batchRequests)
                    {
                        Trace.TraceInformation($"Batch request id: {req.RequestId}, url: {req.Request}");
                    }
                }


                //Calls delta endpoint for mailboxes
                var responses = new List<BatchResponse>();
                try
                {
                    var traceAction = new Action<Exception>(HandleError);
                    // The whole batch is retried up to GlobalRetryCount times with HandleError as
                    // the trace action; ToList materialises the responses inside the retried call.
                    var batchResponses = RetryExecutionPolicy.Execute(() => collector.ExecuteBatchGet(batchRequests).ToList(), settings.GlobalRetryCount, traceAction);
                    if (batchResponses != null)
                    {
                        responses.AddRange(batchResponses);
                    }
                }
                catch (Exception ex)
                {
                    // A failure that escapes the retries leaves responses empty, so no callback
                    // runs and the affected tasks finish on the next pass with the folders they
                    // already had.
                    Trace.TraceError($"Error while BatchGetMailboxFolders execution. Exception: " + ex.ToString());
                }

                try
                {
                    foreach (var response in responses)
                    {
                        // Responses whose id is not in requests are ignored; each callback queues
                        // its task's next commands.
                        if (requests.TryGetValue(response.Request.RequestId, out var call))
                        {
                            call.ProcessResponse(response);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from one callback skips the remaining responses of this pass.
                    Trace.TraceError($"Error while handling BatchGetMailboxFolders response. Exception: " + ex.ToString());
                }

                //Gets all new folders from infrastructure classes.
                foreach (var mbxGuid in temporaryCollectors)
                {
                    // Only tasks that had no commands at the start of this pass are emptied and
                    // removed, so a task is finalised one pass after its last response.
                    if (collectors.TryGetValue(mbxGuid, out var task))
                    {
                        foreach (var folder in task.GetNewFolders())
                        {
                            yield return folder;
                        }
                        collectors.Remove(mbxGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Traces the exception and blocks the calling thread for GlobalRetryTimeoutSec seconds,
        /// e.g. 30 becomes Thread.Sleep(30000); the number traced after "Error #" is
        /// GlobalRetryCount.
        /// </summary>
        private void HandleError(Exception ex)
        {
            Trace.TraceInformation($"Error #{settings.GlobalRetryCount}. Exception: " + ex.ToString());
            Trace.TraceInformation($"Thread timeout for #{settings.GlobalRetryTimeoutSec} seconds.");
            System.Threading.Thread.Sleep(settings.GlobalRetryTimeoutSec * 1000);
        }
    }
}
