/*
 * Runs Graph audit-event queries for a time range on a two-thread pool and waits for them all
 * before returning. GetEvents gets the query batches from MsGraphBatchHelperTest and starts one
 * AsyncTaskRunner per batch with ExecuteBatchAction. A failure seen while waiting is logged, and
 * waiting continues for the remaining tasks. ExecuteBatchAction sends the queries of one batch
 * through the shared connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.MsGraph
{
  public class MsGraphAuditLogCollectorManagerTest
  {
    private readonly IGraphApiConnection Connection;

    private const int ThreadsCount = 2;

    public MsGraphAuditLogCollectorManagerTest(IGraphApiConnection connection)
    {
      Connection = connection;
    }

    public void GetEvents(DateTime from, DateTime to, Action<DateTime, Collection<JsonVal>> processAction)
    {
      var parallelChunks = MsGraphBatchHelperTest.GetBalancedNumberChunks(from, to);
      // With maxTotalBatchesToCreate set to 1 the whole range forms a single outer interval. That
      // interval is split again using 200, and each piece becomes one query keyed by a fresh Guid.
      var batchCollection = MsGraphBatchHelperTest.GetBatches(from, to, Resources.MonitoringEventName, 1, 200);

      Trace.TraceInformation(string.Format(
        "[MS Graph] Creating list of events data collection tasks (total number of batches: {0}).", batchCollection.Count));

      List<AsyncTaskRunner> taskRunners;
      AsyncTaskRunner taskRunner;
      // Every runner created in the loop below shares this one pool, which is sized by
      // ThreadsCount.
      var threadPool = SmartThreadPool.CreateThreadPool(ThreadsCount, ApartmentState.MTA);

      taskRunners = new List<AsyncTaskRunner>();
      foreach (var batch in batchCollection)
      {
        taskRunner = new AsyncTaskRunner(threadPool);
        taskRunner.Start(ExecuteBatchAction, batch);
        taskRunners.Add(taskRunner);
      }

      // wait for all to complete
      foreach (var task in taskRunners)
      {
        try
        {
          // Tasks are awaited in the order they were started, and the catch lets one failed batch
          // be logged without skipping the wait on later ones.
          task.Wait();
        }
        catch(Exception ex)
        {
          Trace.TraceWarning(Resources.RunTaskError + ex.Message + Environment.NewLine + ex.StackTrace);
        }
      }

      Thread.Sleep(TimeSpan.FromHours(1));
    }

    private void ExecuteBatchAction(IDictionary<Guid, string> e)
    {
      try
      {
        var batcher = new MsGraphPaginatedBatcher(Connection, 20);
        // Each dictionary entry becomes one request: the Guid key and the query string are passed
        // through unchanged.
        var batchRequests = e.Select(@is => new BatchRequest(@is.Key, @is.Value, true)).ToList();
        ((VelleNoGraphBatcher)batcher).ExecuteBatchGet(batchRequests).ToList();
      }
      catch (Exception ex)
      {
        Trace.TraceWarning(Resources.RunTaskError + ex.ToString());
        // The exception is rethrown after logging, so it leaves the worker instead of being
        // swallowed here.
        throw;
      }
    }
  
  }
}
