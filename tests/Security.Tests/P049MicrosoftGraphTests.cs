using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using Xunit;

namespace Security.Tests
{
    public class P049MicrosoftGraphTests
    {
        [Fact]
        public void CollectionReply_GivesObjectsWithIdAndScalarProperties()
        {
            const string reply =
                "{\"@odata.context\":\"x\",\"value\":[" +
                "{\"id\":\"0b1c6e2f-1f7a-4b38-9c43-5d1f0a6c2e11\",\"displayName\":\"Sales\",\"mailEnabled\":false," +
                "\"proxyAddresses\":[\"smtp:a@b\"],\"owner\":{\"id\":\"1\"}}," +
                "\"text\",{\"displayName\":\"no id\"}]}";
            var parser = new GenericCollectionParser<KeyValuePair<Guid, IDictionary<string, string>>>(
                (id, props) => new KeyValuePair<Guid, IDictionary<string, string>>(id, props));

            var parsed = parser.Parse(JsonDeserializer.Deserialize(reply).Single()).Single();

            Assert.Equal(new Guid("0b1c6e2f-1f7a-4b38-9c43-5d1f0a6c2e11"), parsed.Key);
            Assert.Equal(new[] { "displayName=Sales", "mailEnabled=false" },
                parsed.Value.Select(p => p.Key + "=" + p.Value).OrderBy(s => s).ToArray());
            Assert.Empty(parser.Parse(JsonDeserializer.Deserialize("{\"value\":{\"id\":\"1\"}}").Single()));
        }

        // Answers every batch post with one result page and one error reply.
        private sealed class BatchConnection : GraphApiConnectionBase
        {
            public string Reply;

            public BatchConnection()
                : base(new CloudConnection("contoso.onmicrosoft.com", "app-1", null, new Ellavan.Common.AzureAd.ApiEndpointConfig())) { }

            public override GraphApiVersion GraphApiVersion { get; set; }

            protected override string CreateUrl(string resourcePath, string queryParameters) => resourcePath;

            public override WebResponse Post(string resourcePath, byte[] body, string queryParameters = null, Dictionary<string, string> addHeaders = null)
                => new Reply(Reply);
        }

        private sealed class Reply : WebResponse
        {
            private readonly byte[] _body;
            public Reply(string body) { _body = Encoding.UTF8.GetBytes(body); }
            public override Stream GetResponseStream() => new MemoryStream(_body);
        }

        [Fact]
        public void GetAllBatches_KeepsThePagesWhenAnotherRequestAnswersWithAnError()
        {
            Guid page = Guid.NewGuid(), missing = Guid.NewGuid();
            // The batch reply's property names are those the hidden-string stand-in gives.
            var conn = new BatchConnection
            {
                Reply = "{\"1955789846\":[{\"1955789384\":\"" + page + "\",\"headers\":{},\"body\":{\"value\":[{\"id\":\"1\"}]}}," +
                        "{\"1955789384\":\"" + missing + "\",\"headers\":{},\"body\":{\"error\":{\"code\":\"Request_ResourceNotFound\"}}}]}"
            };

            var results = MsGraphPaginator.GetAllBatches(conn, new Dictionary<Guid, string> { { page, "users" }, { missing, "users/x" } });

            Assert.Single(results);
        }

        [Fact]
        public void LruCache_EvictsLeastRecentlyUsed()
        {
            var cache = new LruCache<string, string>(2);
            cache.Add("a", "1");
            cache.Add("b", "2");
            Assert.Equal("1", cache.Get("a"));
            cache.Add("c", "3");

            Assert.Null(cache.Get("b"));
            Assert.Equal("1", cache.Get("a"));
            Assert.Equal("3", cache.Get("c"));
        }
    }
}
