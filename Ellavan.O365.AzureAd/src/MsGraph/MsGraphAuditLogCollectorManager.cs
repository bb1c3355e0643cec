/*
 * Collects mailbox-accessed audit events for the range from–to in parallel batches. It first
 * adjusts the batching parameters in place: batch size is capped at 20, and the parameters fall
 * back to a single 1×1 batch when the range cannot be split evenly or the interval is too small.
 * The resulting batch requests run on a two-thread pool. Each task passes its flattened response
 * values to processAction together with the range end. All tasks are then awaited in start order;
 * authentication errors are rethrown, and other errors are only traced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.MsGraph.Batching;

namespace Ellavan.O365.AzureAd.MsGraph
{
	public partial class MsGraphAuditLogCollectorManager
	{
		private BatchingParameters mBatchParameters;
		private IGraphApiConnection mGraphApiConnection;

		private readonly int mNthreads = 2;
		
		public MsGraphAuditLogCollectorManager(IGraphApiConnection connection, BatchingParameters batchParameters)
		{
			mGraphApiConnection = connection;
			mBatchParameters = batchParameters;
		}

		public void GetEvents(DateTime from, DateTime to, Action<DateTime, ICollection<JsonVal>> processAction)
		{
			// Logs the parameters as received, before any adjustment below.
			Trace.TraceInformation(String.Format(BatchingParametersFormatMessageTmpl, mBatchParameters.BatchesNumber, mBatchParameters.BatchSize, mBatchParameters.MinimalInterval));
			// MS Graph Limitation
			if (mBatchParameters.BatchSize > 20)
			{
                // Writes into mBatchParameters, so later calls on this instance start from the
                // adjusted values.
                mBatchParameters.BatchSize = 20;
			}

            // The chunk total is BatchesNumber times BatchSize; for example, 5 batches of 20 give
            // 100 chunks. An unbalanced split collapses everything to one batch of size 1.
            if (!MsGraphBatchHelper.CheckBalancedNumberChunks(from, to, mBatchParameters.BatchesNumber * mBatchParameters.BatchSize))
			{
				mBatchParameters.BatchSize = 1;
				mBatchParameters.BatchesNumber = 1;
			}

			// The interval check runs only for a positive MinimalInterval. The trace after it
			// reports the values actually used.
			if (mBatchParameters.MinimalInterval > 0)
			{
				if (!MsGraphBatchHelper.CheckBatchingParametersByInterval(from, to, mBatchParameters))
				{
					mBatchParameters.BatchSize = 1;
					mBatchParameters.BatchesNumber = 1;
					Trace.TraceInformation(IntervalIsSmallMessage);
				}
				Trace.TraceInformation(String.Format(BatchingParametersMessageTmpl, mBatchParameters.BatchSize, mBatchParameters.BatchesNumber, mBatchParameters.MinimalInterval));
			}

			var queueItems = MsGraphBatchHelper.GetBatchRequestsCollection(
                from, to, MailboxAccessedAuditLogOperationCodeUriPart, mBatchParameters.BatchesNumber, mBatchParameters.BatchSize, MerlotSubscriptionId);

            // mNthreads is 2, so at most two batches run at once, and processAction may be called
            // from two threads concurrently.
            SmartThreadPool smartThreadPool = SmartThreadPool.CreateThreadPool(mNthreads, ApartmentState.MTA);

			List<AsyncTaskRunner> taskList = new List<AsyncTaskRunner>();
			using (var queueItemsEnumerator = queueItems.GetEnumerator())
			{
				while (queueItemsEnumerator.MoveNext())
				{
					// Declared inside the loop, so each lambda captures its own batch. The lambda
					// reads this captured variable, not its bi argument.
					var currentBatch = queueItemsEnumerator.Current;
					var asyncTaskRunner = new AsyncTaskRunner(smartThreadPool);
					
					asyncTaskRunner.Start(bi =>
					{
						// Each task builds its own batcher from the current BatchSize and
						// BatchingPolicy.
						var batcher = new MsGraphPaginatedBatcher(
		                    mGraphApiConnection,
		                    mBatchParameters.BatchSize,
		       				mBatchParameters.BatchingPolicy,
		                    null);
						var response = batcher.ExecuteBatchGet(currentBatch);
						
						// Every call receives the overall end time to, not the batch's own
						// sub-range. Responses with 3 and 2 values produce one list of 5.
						processAction(to, response.Select(r => r.Body.Values).SelectMany(r => r).ToList());
						
					}, currentBatch);
					taskList.Add(asyncTaskRunner);
				}
			}

			// Waiting follows the order tasks were started.
			foreach (var t in taskList)
			{
				try
				{
					t.Wait();
				}
				catch (Exception e) when (e.InnerException is AzureAdAuthenticationException)
				{
					Trace.TraceError(ExceptionWasThrownMessage + ": " + e.InnerException.Message + " STACKTRACE: " + e.InnerException.StackTrace);
					// Rethrowing stops the loop, so tasks later in the list are not awaited.
					throw new AzureAdAuthenticationException(e.InnerException.Message, e.InnerException);
				}
				catch (Exception e)
				{
					// Any other failure loses that batch's events after a warning, and the
					// remaining tasks are still awaited.
					Trace.TraceWarning(ExceptionWasThrownMessage + ": " + e.Message + " STACKTRACE: " + e.StackTrace);
				}
			}
		}
	}
}
