/*
 * Splits a date range into sub-ranges and turns each into a Graph batch request: the relative
 * request body plus a from/to filter on parameterName, under a new GUID.
 * GetBatchRequestsCollection splits twice, first into batchesNumber ranges and then each of those
 * into requestsInBatch requests. The two check methods test whether a range is wide enough for a
 * given split.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.Helpers;

namespace Ellavan.O365.AzureAd.MsGraph.Batching
{
    public static class MsGraphBatchHelper
    {
        public static Collection<BatchRequest> GetBatchRequests(
            DateTime from,
            DateTime to,
            string relativeRequestBody,
            int requestsInBatch,
            string parameterName)
        {
            Trace.TraceInformation(AuditData.CreatingBatchRequest);
            var requests = new Collection<BatchRequest>();

            foreach (var dates in SplitDateTimeHelper.SplitDateRange(from, to, requestsInBatch))
            {
                var currentBatchFilter = relativeRequestBody +
                                         MsGraphQueryBuilder.CreateFilterFromTo(
                                             dates.StartDateTime,
                                             dates.EndDateTime,
                                             parameterName);

                var currentBatchRequest = new BatchRequest(Guid.NewGuid(),
                                                    currentBatchFilter);
                requests.Add(currentBatchRequest);
                Trace.TraceInformation(
                    string.Format(AuditData.FormatedDatesForRequest, dates.StartDateTime, dates.EndDateTime));
            }

            return requests;
        }

        public static IEnumerable<Collection<BatchRequest>> GetBatchRequestsCollection(
            DateTime from,
            DateTime to,
            string relativeRequestBody,
            int batchesNumber,
            int requestsInBatch,
            string parameterName)
        {
            foreach (var dates in SplitDateTimeHelper.SplitDateRange(from, to, batchesNumber))
            { 
                // Because of yield, each batch is built only when the caller moves to it.
                yield return GetBatchRequests(dates.StartDateTime, dates.EndDateTime, relativeRequestBody, requestsInBatch,
                    parameterName);
            }
        }

        public static bool CheckBalancedNumberChunks(
            DateTime from,
            DateTime to, int chunks)
        {
            // The test is strict: 10 chunks fit in 60 seconds, but not in 10 seconds or fewer.
            return (to - from).TotalSeconds > chunks;
        }

        public static bool CheckBatchingParametersByInterval(
            DateTime from,
            DateTime to,
            BatchingParameters parameters)
        {
            // Computes the seconds that each request would cover; for example, 3600 seconds with
            // BatchSize 10 and BatchesNumber 6 gives 60, which passes only if MinimalInterval is
            // 60 or less.
            return (to - from).TotalSeconds / (parameters.BatchSize * parameters.BatchesNumber) >=
                   parameters.MinimalInterval;
        }
    }
}
