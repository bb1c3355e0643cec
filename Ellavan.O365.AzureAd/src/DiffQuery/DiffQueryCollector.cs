/*
 * Pulls pages of directory changes from a diff query paginator and passes each page, through a
 * queue, to a DiffQueryAsyncProcessor that runs the process action on its own thread. Collect owns
 * a whole run: it creates a fresh queue and processor, fetches pages on the calling thread, then
 * shuts the processor down. That shutdown waits until the queued pages are processed. In proactive
 * retry mode, Collect keeps restarting queries from the latest delta link until Shutdown is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.AzureAd;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    /// <summary>
    /// Uses Microsoft DiffQuery API and returns the list of changes.
    /// </summary>
    public class DiffQueryCollector
    {
        private readonly object shutdownLocker = new object();
        /// <summary>
        /// Read and written under shutdownLocker. It is checked only between query rounds in
        /// proactive retry mode.
        /// </summary>
        private bool shutdown;

        /// <summary>
        /// Pause between page requests within one query. A zero or negative value disables the
        /// pause.
        /// </summary>
        private readonly TimeSpan interval;
        private readonly bool enableProactiveRetryMode;
        private readonly TimeSpan proactiveRetryModeInterval;
        private LockableQueue<DiffQueryPage> diffQueriesQueue;
        private readonly Action<DiffQueryPage> processAction;
        private readonly IDiffQueryPaginator diffQueryPaginator;

        // Lost from the tree (DiffQueryWorkflowManager's form): a collector without the proactive
        // retry mode.
        public DiffQueryCollector(IAuthenticatedClient azureClient, Action<DiffQueryPage> processAction, TimeSpan interval,
            DiffQuerySettings settings, ApiEndpointConfig apiEndpointConfig)
            : this(azureClient, processAction, interval, false, TimeSpan.Zero, settings, apiEndpointConfig)
        {
        }

        private DiffQueryCollector(IAuthenticatedClient azureClient, Action<DiffQueryPage> processAction, TimeSpan interval,
            bool enableProactiveRetryMode, TimeSpan proactiveRetryModeInterval, DiffQuerySettings settings, ApiEndpointConfig apiEndpointConfig)
        {
            if(azureClient == null)
                throw new ArgumentNullException("The parameter 'azureClient' is null.");
            if(processAction == null)
                throw new ArgumentNullException("The parameter 'processAction' is null.");

            this.processAction = processAction;
            this.interval = interval;
            this.enableProactiveRetryMode = enableProactiveRetryMode;
            this.proactiveRetryModeInterval = proactiveRetryModeInterval;
            // The paginator is created once per collector and reused by every Collect call.
            diffQueryPaginator = GraphObjectsApiFactory.DiffQueryPaginatorFactoryInstance.CreateDiffQueryPaginator(azureClient, apiEndpointConfig, settings);
        }

        /// <summary>
        /// Collects Diff API data starting from the specified delta link.
        /// </summary>
        /// <param name="deltaLink">The continuation point of the previous DiffQuery.</param>
        public void Collect(string deltaLink)
        {
            Trace.TraceInformation("Start collect Diff API data...");

            // The processor has 2 threads, 1 is for Diff Query API and 1 is for processing returned data
            DiffQueryAsyncProcessor processor = null;
            // A new queue is created for each Collect call. MakeDiffQuery writes to this field, so
            // Collect must set it before querying.
            diffQueriesQueue = new LockableQueue<DiffQueryPage>();

            try
            {
                processor = new DiffQueryAsyncProcessor(diffQueriesQueue, processAction);
                processor.Start();

                if (!enableProactiveRetryMode)
                {
                    MakeDiffQuery(deltaLink);
                }
                else
                {
                    string startLink = null;

                    while (true)
                    {
                        lock (shutdownLocker)
                        {
                            if (shutdown)
                                break;
                        }
                        if (proactiveRetryModeInterval > TimeSpan.Zero)
                        {
                            Thread.Sleep(proactiveRetryModeInterval);
                        }
                        // The first round starts from deltaLink, and each later round starts from
                        // the delta link returned by the round before.
                        startLink = MakeDiffQuery(startLink ?? deltaLink);
                    }
                }

                // End of all work
                processor.Shutdown();
                // Clearing the reference tells the finally block that shutdown has already
                // happened, so it is not repeated.
                processor = null;

                Trace.TraceInformation("Diff API data are collected.");
            }
            finally
            {
                try
                {
                    // The processor is non-null here only when an exception escaped. Shutting it
                    // down still drains the queued pages before that exception propagates.
                    if(processor != null)
                    {
                        Trace.TraceInformation("Shutdown the processor after an error - start");
                        processor.Shutdown();
                        processor = null;
                    }
                }
                catch(Exception exc)
                {
                    Trace.TraceError("Shutdown the processor after an error exception - " + exc.ToString());
                    throw;
                }
            }
        }

        public void Shutdown()
        {
            lock (shutdownLocker)
            {
                shutdown = true;
            }
        }

        /// <summary>
        /// Make DiffQuery and process its results.
        /// </summary>
        /// <param name="deltaLink">The last DiffQuery result deltaLink value (continuation point for previous DiffQuery)</param>
        private string MakeDiffQuery(string deltaLink)
        {
            bool isFirstRun = true;
            DiffQueryPage diffQueryPage;
            do
            {
                // Pause between API calls
                if (!isFirstRun && interval > TimeSpan.Zero)
                {
                    Thread.Sleep(interval);
                }

                diffQueryPage = diffQueryPaginator.PerformDiffQuery(deltaLink);

                deltaLink = diffQueryPage.DeltaLink;
                TraceHelper.TraceVerbose("Actual DeltaLink = " + diffQueryPage.DeltaLink);
                TraceHelper.TraceVerbose("Actual Query string results:" + diffQueryPage.DiffQueryValue);

                // Every page is queued for the processor thread, the last one included, before the
                // loop checks LastPage.
                diffQueriesQueue.Queue(diffQueryPage);
                isFirstRun = false;
            } while (!diffQueryPage.LastPage);

            // The last page's delta link is the continuation point for the next round.
            return diffQueryPage.DeltaLink;
        }
    }
}
