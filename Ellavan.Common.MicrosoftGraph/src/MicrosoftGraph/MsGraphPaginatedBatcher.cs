/*
 * Wraps another batcher so that paged Graph responses are followed to their last page. It pulls
 * requests lazily from the input in chunks of up to the batch size, putting retries and next-page
 * requests first, and waits until the error policy's wait time. Responses that carry a next link
 * are stored by RequestId and a follow-up request is queued; when the final page arrives, the
 * stored pages are merged and yielded as one response.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph
{
    public class MsGraphPaginatedBatcher : VelleNoGraphBatcher
    {
        private readonly IGraphApiConnection _conn;
        private readonly int                 _batchSize;
        private readonly IBatcherErrorPolicy _batcherErrorPolicy;
        private readonly VelleNoGraphBatcher     _internalBatcher;

        public MsGraphPaginatedBatcher(IGraphApiConnection conn, int batchSize, IBatcherErrorPolicy batcherErrorPolicy = null, VelleNoGraphBatcher internalBatcher = null)
        {
            _conn            = conn;
            _batchSize       = batchSize;
            // Without explicit arguments, responses are checked by DefaultBatcherPolicy and sent
            // through an MsGraphBatcher on the same connection.
            _batcherErrorPolicy   = batcherErrorPolicy ?? new DefaultBatcherPolicy();
            _internalBatcher = internalBatcher ?? new MsGraphBatcher(conn);
        }
        
        public IEnumerable<BatchResponse> ExecuteBatchGet(IEnumerable<BatchRequest> batch)
        {
            // One enumerator is shared by every pass, so input is consumed only as space in a
            // batch allows; as an iterator, nothing runs until the caller enumerates.
            using var enumerator = batch.GetEnumerator();
            var getMoreRequests = new List<BatchRequest>();
            var batchList = new List<BatchRequest>();
            var shouldContinue = new ErrorPolicyResult();
            // Pages received so far for each RequestId whose last page has not yet arrived.
            var dict = new Dictionary<Guid, List<BatchResponse>>();

            // Becomes false once the input is exhausted; after that the loop runs only while
            // follow-ups or retries remain.
            var race = true;
            while (shouldContinue.ContinueExecution && (race || getMoreRequests.Any() || shouldContinue.RetryRequests.Any()))
            {
                batchList.Clear();
                // Retries and follow-ups are never dropped and may exceed the batch size: with
                // size 20 and 25 pending, the batch has 25 items and no new input.
                batchList.AddRange(shouldContinue.RetryRequests);
                batchList.AddRange(getMoreRequests);
                getMoreRequests.Clear();
                while(batchList.Count < _batchSize)
                {
                    race = enumerator.MoveNext();
                    if (!race)
                        break;
                    batchList.Add(enumerator.Current);
                }
                var now = DateTime.UtcNow;
                // A wait time that is already past gives a negative span, so no sleep happens.
                var timeToWait = shouldContinue.WaitTime - now;
                if (timeToWait > TimeSpan.Zero)
                {
                    Trace.TraceInformation($"Sleeping till {shouldContinue.WaitTime:O}.{now:O} for {timeToWait} before sending batch.");
                    Thread.Sleep(timeToWait);
                }
                var result = _internalBatcher.ExecuteBatchGet(batchList);
                // If the policy stops execution, the loop ends and pages still held in dict are
                // not yielded.
                shouldContinue = _batcherErrorPolicy.CheckResponse(result);
                foreach (var response in shouldContinue.FinalResponses)
                {
                    string nextLink;
                    // A next link is followed only when the request asked for it.
                    if (response.Request.QueryNextLink && response.Body != null)
                    {
                        nextLink = response.Body.OdataNextLink;
                    }
                    else
                    {
                        nextLink = string.Empty;
                    }
                    if (!string.IsNullOrEmpty(nextLink))
                    {
                        if (dict.TryGetValue(response.Request.RequestId, out var lst))
                        {
                            lst.Add(response);
                        }
                        else
                        {
                            dict.Add(response.Request.RequestId, new List<BatchResponse>{response});
                        }
                        // The follow-up keeps the RequestId so its pages group together, and it
                        // sets queryNextLink so that later pages are followed too.
                        var item = new BatchRequest(response.Request.RequestId, GetRelativeUriFromNextLink(nextLink), queryNextLink: true);
                        getMoreRequests.Add(item);
                        continue;
                    }
                    if (dict.TryGetValue(response.Request.RequestId, out var lstToMerge))
                    {
                        lstToMerge.Add(response);
                        var processed = MergeResponses(lstToMerge);
                        dict.Remove(response.Request.RequestId);
                        yield return processed;
                        continue;
                    }
                    yield return response;
                }
            }
        }

        /// <summary>
        /// Appends the values of pages two onward to the value array in the first page's original
        /// JSON and returns the first response.
        /// </summary>
        private BatchResponse MergeResponses(IList<BatchResponse> resp)
        {
            if (resp.Count == 1)
                return resp[0];
            var responseToReturn = resp[0];
            var valuesNodes = GetValuesNodes(responseToReturn.OriginalResponse);
            for (var i = 1; i < resp.Count; i++)
            {
                foreach (var respBodyValue in resp[i].Body.Values)
                {
                    valuesNodes.Add(respBodyValue);
                }
            }

            return responseToReturn;
        }

        private ICollection<JsonVal> GetValuesNodes(JsonNode node)
        {
            // Without a body/value node, the values go into a detached list and are lost.
            if (!node.TryGetJsonNode("body", out var bodyNode))
                return new List<JsonVal>();
            if (!bodyNode.TryGetJsonNodes("value", out var valueNode))
                return new List<JsonVal>();

            return valueNode;
        }

        private static string GetRelativeUriFromNextLink(string nextUrl)
        {
            var queryParamStart = nextUrl.IndexOf("//", StringComparison.Ordinal) + 2;
            var relativeUriStart = nextUrl.IndexOf("/", queryParamStart, StringComparison.Ordinal) + 1;
            return nextUrl.Substring(nextUrl.IndexOf("/", relativeUriStart, StringComparison.Ordinal) + 1);
        }
    }
}
