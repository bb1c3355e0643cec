/*
 * Fetches Microsoft Graph data page by page in two ways. GetAllBatches sends a set of request
 * paths through an MsGraphBatcher in repeated passes. Each pass merges throttled requests back in,
 * sleeps, runs the batch, then turns every reply into results, a follow-up request built from its
 * next link, or a retry. GetAll lazily issues one request and, when asked, keeps following each
 * response's NextLink, while GetFirstPage takes only its first response. The private helpers read
 * OData properties and retry-after values out of reply bodies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;

using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Helpers;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.AzureApi.MsGraph;

namespace Ellavan.Common.MicrosoftGraph
{
    public class MsGraphPaginator
    {
        public static Collection<JsonVal> GetAllBatches(

            IGraphApiConnection conn,
            IDictionary<Guid, string> batches
        )
        {
            try
            {
                var batcher = new MsGraphBatcher(conn);

                // Working copy, so the caller's dictionary is not changed; it holds the requests
                // for the next pass and is refilled with next-link requests.
                var remainingBatches = new Dictionary<Guid, string>(batches);

                var remainingRetries = new Dictionary<Guid, string>();

                var results = new List<JsonVal>();

                // Starts true so the first pass always runs; it turns false after a pass that
                // queues no next-link requests, and from then on only pending retries keep the
                // loop going.
                var nextLinkChecked = true;

                // Counts consecutive passes that contain only retries; three such passes end the
                // loop even if requests are still throttled, and those requests then add nothing
                // to the results.
                var failCounter = 0;

                // Seconds to wait before each pass; it only ever rises, so later passes sleep for
                // the largest retry-after seen so far in this call.
                var retryTimeout = 0D;

                var batchResponseBodyExtractor = new BatchResponseBodyExtractor();

                // Maps each resource path to the first query seen throttled for it; it is used
                // only for the trace message at the end.
                var throttlingStats = new Dictionary<string, string>();

                while ((nextLinkChecked || remainingRetries.Any()) && failCounter < 3)
                {
                    // Blocks the calling thread. The cast drops the fraction, so a retry-after of
                    // 1.5 waits 1 second, and the first pass waits 0.
                    Thread.Sleep(((int)retryTimeout) * 1000);

                    // If the last pass queued both new pages and retries, neither branch fires and
                    // the count stays as it was.
                    if (!remainingBatches.Any() && remainingRetries.Any())
                    {
                        ++failCounter;
                    }
                    else if (!remainingRetries.Any())
                    {
                        failCounter = 0;
                    }

                    // Add throws on a duplicate key, so retry keys must differ from the fresh
                    // Guids given to next-link requests.
                    foreach (var remainingRetry in remainingRetries)
                    {
                        remainingBatches.Add(remainingRetry.Key, remainingRetry.Value);
                    }

                    // Snapshot of this pass's requests, needed because remainingBatches is cleared
                    // before a throttled reply looks up its original request string by key.
                    var remainingBatchRequests =
                        new Dictionary<Guid, string>(remainingBatches);

                    var batchResponse =
                        batcher.ExecuteBatchGet(remainingBatches);

                    remainingBatches.Clear();

                    remainingRetries.Clear();

                    foreach (var batchOperationResult in batchResponse)
                    {
                        var body = batchResponseBodyExtractor.Extract(batchOperationResult.Value);

                        // A body carrying "value" whose response has a retry-after is treated as a
                        // throttled reply here, not as a result page.
                        if (body.Properties.ContainsKey("value") && HasRetryAfter(batchOperationResult.Value))
                        {
                            var valueValue = body.Properties["value"].GetNodeValue();

                            var resourcePath = GetOdataResourcePath(valueValue);

                            if (!throttlingStats.ContainsKey(resourcePath))
                            {
                                throttlingStats[resourcePath] = GetOdataQuery(valueValue);
                            }

                            var responseRetryTimeout = GetBatchItemRetryTimeout(batchOperationResult.Value);

                            if (responseRetryTimeout > retryTimeout)
                            {
                                retryTimeout = responseRetryTimeout;
                            }

                            // Requeues the original request under the same key; the lookup
                            // requires the reply's key to be one of this pass's requests.
                            remainingRetries.Add(batchOperationResult.Key, remainingBatchRequests[batchOperationResult.Key]);

                            continue;
                        }

                        var nextLink = GetNextLink(body);

                        if (!string.IsNullOrEmpty(nextLink))
                        {
                            remainingBatches.Add(Guid.NewGuid(), GetNextLinkRequest(nextLink));
                        }

                        results.AddRange(GetResults(body));
                    }

                    if (!remainingBatches.Any())
                    {
                        nextLinkChecked = false;
                    }
                }

                if (throttlingStats.Any())
                {
                    // Builds entries of the form path:query, joined by commas.
                    var qstring =
                        String.Join(",", throttlingStats.Select(x => x.Key + ":" + x.Value));

                    Trace.TraceInformation("Throttling is in place for " + qstring);
                }

                return new Collection<JsonVal>(results);
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException("AzureFunctionTreeBuilder.TraceWebException: ", ex);
                // Rethrows with the original stack after tracing.
                throw;
            }
        }

        /// <summary>
        /// Runs lazily: no request or trace happens until the caller enumerates, and stopping
        /// enumeration early stops further requests. With allPages false exactly one request is
        /// made.
        /// </summary>
        public static IEnumerable<MsGraphResponse> GetAll(IGraphApiConnection conn, MsGraphRequest request, bool allPages = false)
        {
            Trace.TraceInformation(
                "Running paginated request: " +
                request.ResourcePath +
                " " +
                request.QueryParameters);

            var response = conn.Get(request);

            yield return response;

            while (allPages && !String.IsNullOrEmpty(response.NextLink))
            {
                // The next request keeps the original body and headers, passes the response's
                // NextLink as the third argument and passes null as the first.
                request = new MsGraphRequest(
                    null,
                    request.Body,
                    response.NextLink,
                    request.Headers);

                Trace.TraceInformation(
                    "Running paginated request: " +
                    request.ResourcePath +
                    " " +
                    request.QueryParameters);

                response = conn.Get(request);

                yield return response;
            }
        }

        /// <summary>
        /// GetAll defaults to allPages false, so this issues one request and returns that response.
        /// </summary>
        public static MsGraphResponse GetFirstPage(IGraphApiConnection conn, MsGraphRequest request)
        {
            return
                GetAll(conn, request)
                .FirstOrDefault();
        }

        private static string GetNextLinkRequest(string nextLink)
        {
            return nextLink.Substring(nextLink.IndexOf("/", nextLink.IndexOf("/", StringComparison.Ordinal) + 2, StringComparison.Ordinal) + 1);
        }

        /// <summary>
        /// An empty string when "odata.nextLink" is absent, which GetAllBatches treats as the last
        /// page.
        /// </summary>
        private static string GetNextLink(JsonNode body)
        {
            string nextLink;

            return body.TryGetProperty("odata.nextLink", out nextLink) ?
                nextLink :
                string.Empty;
        }

        /// <summary>
        /// Returns an empty sequence when "value" is absent, so such a reply adds no results.
        /// </summary>
        private static IEnumerable<JsonVal> GetResults(JsonNode body)
        {
            return
                body.Properties.ContainsKey("value") ?
                    body.Properties["value"].GetValues() :
                Enumerable.Empty<JsonVal>();
        }

        /// <summary>
        /// Read from the "value" node of a throttled reply; replies without the property are
        /// grouped in throttlingStats under the empty key.
        /// </summary>
        private static string GetOdataResourcePath(JsonNode valueValue)
        {
            string odataResourcePath;

            return valueValue.TryGetProperty("odata.resourcePath", out odataResourcePath) ?
                odataResourcePath :
                string.Empty;
        }

        private static double GetBatchItemRetryTimeout(JsonNode response)
        {
            string retryAfter;

            return !response.Properties[MsGraphConst.ResponseNode].GetNodeValue().TryGetProperty(MsGraphConst.RetryAfterOdataParameter, out retryAfter) ? 0 : Convert.ToDouble(retryAfter);
        }

        /// <summary>
        /// Does the same lookup as GetBatchItemRetryTimeout but only reports presence; both index
        /// the ResponseNode property directly, so the reply must contain it.
        /// </summary>
        private static bool HasRetryAfter(JsonNode response)
        {
            string retryAfter;

            return response.Properties[MsGraphConst.ResponseNode].GetNodeValue().TryGetProperty(MsGraphConst.RetryAfterOdataParameter, out retryAfter);
        }

        /// <summary>
        /// An empty string when "odata.query" is absent.
        /// </summary>
        private static string GetOdataQuery(JsonNode valueValue)
        {
            string odataQuery;

            return valueValue.TryGetProperty("odata.query", out odataQuery) ?
                odataQuery :
                string.Empty;
        }
    }
}
