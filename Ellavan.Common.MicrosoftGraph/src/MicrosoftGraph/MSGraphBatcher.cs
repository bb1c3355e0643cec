/*
 * Sends several Graph requests as one POST and matches each reply back to the request that asked
 * for it. Each ExecuteBatchGet overload follows the same path: CreateBatchJSON builds one JSON
 * body from id/request pairs, GetRawBatchResponses posts it through the injected connection and
 * parses the reply, and GetResponsesDictionary indexes the reply's array entries by their id. The
 * Guid overload converts keys to strings and back around the string overload. The BatchRequest
 * overload also turns each matched entry into a BatchResponse. The only instance state is the
 * connection; the format strings are static and shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph
{
    public class MsGraphBatcher : VelleNoGraphBatcher
    {
        private readonly IGraphApiConnection graphConnection;

        public MsGraphBatcher(IGraphApiConnection msGraphConn)
        {
            graphConnection = msGraphConn;
        }


        private static string ns = p.cg(1955789384);

        private static string nt = p.cg(1955789761);

        /// <summary>
        /// Format string for one request entry, filled with the request id, nt and the request
        /// text.
        /// </summary>
        private static string nu = p.cg(1955789819);

        /// <summary>
        /// Format string for the whole body, with a single placeholder that takes the joined
        /// entries.
        /// </summary>
        private static string nv = p.cg(1955789704);

        public IDictionary<Guid, JsonNode> ExecuteBatchGet(IDictionary<Guid, string> batch)
        {
            // dictionary with Guid as key replaced with string dictionary since the Guid.ToString() is used in all cases, except "ExecuteBatchGet"
            var dictGuidToString = batch.Keys.ToDictionary(r => r.ToString(), a => batch[a]);

            var dictStringToNode = ExecuteBatchGet(dictGuidToString);

            // Guid.ToString() and new Guid(string) round-trip, so each caller Guid comes back as
            // the same key.
            return dictStringToNode.Keys.ToDictionary(a => new Guid(a), a => dictStringToNode[a]);
        }

        public IDictionary<string, JsonNode> ExecuteBatchGet(IEnumerable<KeyValuePair<string, string>> batch)
        {
            Dictionary<string, JsonNode> dictionary = new Dictionary<string, JsonNode>();

            if (batch == null)
            {
                return dictionary;
            }

            var json = CreateBatchJSON(batch);

            var result = GetRawBatchResponses(json);

            var dictValues = GetResponsesDictionary(result);

            // Walks the caller's batch rather than the replies, so every requested key appears in
            // the result in request order. Duplicate keys make Dictionary.Add throw.
            foreach (var entry in batch)
            {
                if (dictValues.TryGetValue(entry.Key, out var val))
                {
                    dictionary.Add(entry.Key, val);
                }
                else
                {
                    // A request with no matching reply still gets an entry, with a null value.
                    dictionary.Add(entry.Key, null);
                }
            }

            return dictionary;
        }


        /// <summary>
        /// This is an iterator, so nothing is posted until the result is enumerated, and each new
        /// enumeration posts the batch again. A null or empty batch yields nothing.
        /// </summary>
        public IEnumerable<BatchResponse> ExecuteBatchGet(IEnumerable<BatchRequest> batch)
        {


            // If the provided batch request is valid, execute it and create a dictionary of responses, where the key is the requestId and the value is the response
            if (batch != null && batch.Any())
            {
                var json = CreateBatchJSON(batch);

                var result = GetRawBatchResponses(json);

                var dictValues = GetResponsesDictionary(result);

                foreach (var request in batch)
                {
                    // The lookup key is RequestId.ToString(), the same string CreateBatchJSON
                    // sends as the id, so replies match their requests.
                    if (dictValues.TryGetValue(request.RequestId.ToString(), out var val))
                    {
                        yield return BatchResponseParser(request, val);
                    }
                    else
                    {
                        yield return new BatchResponse(request, null);
                    }
                }
            }
        }


        /// <summary>
        /// Builds a BatchResponse from one reply entry. A missing or unparsable status leaves
        /// statusCode at 0. If the nested node is absent, the body stays a default
        /// BatchResponseBody.
        /// </summary>
        private static BatchResponse BatchResponseParser(BatchRequest batchRequest, JsonNode jsonNode)
        {
            string status;
            int statusCode = 0;

            if (jsonNode.TryGetValue("status", out status))
            {
                int.TryParse(status, out statusCode);
            }

            JsonNode jsonNodeResponse;

            jsonNode.TryGetJsonNode(p.cg(1955789275), out jsonNodeResponse);


            BatchResponseBody body = new BatchResponseBody();

            //if the JSONNode holds a nested response node it is presumed that the response is valid and contains the actual data requested
            if (jsonNode.TryGetJsonNode(p.cg(1955789296), out var jsonNodeResponseResponse))
            {
                string context = null;
                string count = null;
                JsonNode value = null;

                bool hasQueryResponse = jsonNodeResponseResponse.TryGetJsonNode("responses", out var jsonNodeResponsesResponsesResponse);

                if (hasQueryResponse)
                {
                    jsonNodeResponsesResponsesResponse.TryGetValue("@odata.context", out context);

                    jsonNodeResponsesResponsesResponse.TryGetValue("@odata.count", out count);

                    jsonNodeResponsesResponsesResponse.TryGetJsonNode(p.cg(1955789743), out value);
                }


                // the value object typically contains a list/ set of json nodes. When it does not and it is a single valid object it is added to a list to be consistent
                if (!jsonNodeResponseResponse.TryGetJsonNodes(p.cg(1955789379), out var jsonNodes))
                {
                    // Fallback order: an array is used as is, a single node is wrapped in a
                    // one-item list, and otherwise the whole nested node becomes the only item.
                    if (jsonNodeResponseResponse.TryGetJsonNode(p.cg(1955789379), out var jsonNode1))
                    {
                        jsonNodes = new List<JsonVal>() {
                            new JsonVal(jsonNode1)
                        };
                    }
                    else
                    {
                        jsonNodes = new List<JsonVal>() {
                            new JsonVal(jsonNodeResponseResponse)
                        };
                    }
                }



                jsonNodeResponseResponse.TryGetValue("@odata.nextLink", out var nextLink);
                jsonNodeResponseResponse.TryGetValue("@odata.deltaLink", out var deltaLink);

                // A reply with a nested response node is taken as valid: no error, its context, next link
                // and values (the query-response flag, count, value node and delta link are not kept).
                body = new BatchResponseBody(false, null, null, null, context, nextLink, jsonNodes);

            }



            return new BatchResponse(batchRequest, jsonNode, statusCode, jsonNodeResponse, body);

        }



        /// <summary>
        /// Turns each BatchRequest into an id/request pair and reuses the string-pair overload.
        /// </summary>
        private string CreateBatchJSON(IEnumerable<BatchRequest> request)
        {
            var requestStrings = request.Select(a => new KeyValuePair<string, string>(a.RequestId.ToString(), a.Request));

            var reqList = requestStrings.ToList();

            return CreateBatchJSON(reqList);
        }

        private string CreateBatchJSON(IEnumerable<KeyValuePair<string, string>> batch)
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, string> item in batch)
            {
                // Each entry is the nu format wrapped between the same opening and closing pieces
                // that wrap the whole body below.
                var s = p.cg(1955789931) + string.Format(nu, item.Key.ToString(), nt, item.Value) + p.cg(1955789923);

                list.Add(s);
            }
            // The entries are joined with a separator, so an empty batch produces the outer
            // wrapper around an empty string.
            string s2 = string.Join(p.cg(1955789191), list.ToArray());

            return p.cg(1955789931) + string.Format(nv, s2) + p.cg(1955789923);
        }

        private IEnumerable<JsonNode> GetRawBatchResponses(string json)
        {
            IEnumerable<JsonNode> nodes = null;

            // The JSON is sent as UTF-8 bytes.
            var httpResponseArray = Encoding.UTF8.GetBytes(json);

            //Perform the actual batch request and get result
            using (var res = graphConnection.Post(p.cg(1955789851), httpResponseArray, null, null))
            using (
                var reader = new StreamReader(res.GetResponseStream()))
            {
                JsonDeserializer.TryDeserialize(reader.ReadToEnd(), out nodes);
            }

            //Return null if no results where found
            if (nodes == null || !nodes.Any())
            {
                // Returns null rather than an empty sequence. GetResponsesDictionary treats null
                // and empty the same way, so callers then see no matches.
                return null;
            }

            return nodes;
        }
        private IDictionary<string, JsonNode> GetResponsesDictionary(IEnumerable<JsonNode> batchReponses)
        {
            Dictionary<string, JsonNode> dictionary = new Dictionary<string, JsonNode>();

            if (batchReponses == null || !batchReponses.Any())
            {
                return dictionary;
            }

            // Only the first top-level node is inspected, and its property must be a JSON array,
            // or the result is empty.
            if (!batchReponses.First().Properties.TryGetValue(p.cg(1955789846), out var val) || val.Type != JsonValueType.Array)
            {
                return dictionary;
            }


            var vals = val.GetValues();

            foreach (var item in vals)
            {
                // Array elements that are not objects, or that lack the id property, are skipped.
                // Two elements with the same id make Add throw.
                if (item.Type == JsonValueType.Node)
                {
                    var nodeVal = item.GetNodeValue();

                    if (nodeVal.TryGetProperty(p.cg(1955789384), out string val2))
                    {
                        dictionary.Add(val2, nodeVal);
                    }
                }
            }

            return dictionary;
        }
    }
}
