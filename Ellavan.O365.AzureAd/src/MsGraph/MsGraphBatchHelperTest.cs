/*
 * Builds batches of Graph query strings that together cover a date range, and picks a thread count
 * from the length of the range. GetBatches splits the range twice with SplitDateTimeHelperTest.
 * The first split is driven by maxTotalBatchesToCreate and gives one batch per outer interval. The
 * second split is driven by batchSiz. Each resulting piece becomes the event name plus a from/to
 * filter.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd.MsGraph
{
  internal static class MsGraphBatchHelperTest
  {
        public static Collection<IDictionary<Guid, string>> GetBatches(DateTime fromDateTime, DateTime toDateTime,
      string monitoringEventName, int maxTotalBatchesToCreate, int batchSiz)
    {
      var batchCollection = new Collection<IDictionary<Guid, string>>();

      var dateTimeIntervals = SplitDateTimeHelperTest.SplitDateRange(fromDateTime, toDateTime, maxTotalBatchesToCreate);

      foreach (var dtInterval in dateTimeIntervals)
      {
        var batch = new Dictionary<Guid, string>();

        var logsDateIntervals = SplitDateTimeHelperTest.SplitDateRange(dtInterval.StartDateTime, dtInterval.EndDateTime, batchSiz);

        foreach (var logsInterval in logsDateIntervals)
        {
          // A fresh Guid for each key keeps Add from failing on a duplicate key, even when two
          // pieces produce the same query text.
          batch.Add(Guid.NewGuid(),
            monitoringEventName + MsGraphQueryBuilderTest.CreateFilterFromTo(logsInterval.StartDateTime, logsInterval.EndDateTime));
        }

        batchCollection.Add(batch);

      }

      return batchCollection;
    }

    public static int GetBalancedNumberChunks(DateTime fromDateTime, DateTime toDateTime)
    {
      // Traced values: a 600-second range gives 20, a 60-second range gives 2, and a range of 2
      // seconds or less, including a negative one, gives 1.
      var timeDifferenceSeconds = (toDateTime - fromDateTime).TotalSeconds;
      var threads = 1;
      if (timeDifferenceSeconds > 400)
      {
        threads = 20;
      }
      else if (timeDifferenceSeconds > 2)
      {
        threads = 2;
      }

      return threads;
    }
  }
}
