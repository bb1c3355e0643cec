using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Ellavan.Common.AzureApi.Converters;
using Ellavan.Common.AzureApi.JSON;
using Xunit;

namespace Security.Tests
{
    public class P037AzureApiTests
    {
        [Fact]
        public void GraphReply_IsReadIntoNodesAndValues()
        {
            const string reply =
                "{\"@odata.nextLink\":\"https://graph.example/v1.0/users?$skiptoken=a\\u0062\"," +
                " \"value\":[{\"id\":\"1\",\"accountEnabled\":true,\"manager\":null," +
                "\"address\":{\"city\":\"Line \\\"A\\\"\"}}, 42, {\"id\":\"2\",\"tags\":[]}]}";

            JsonNode page = JsonDeserializer.Deserialize(reply).Single();

            Assert.True(page.TryGetProperty("@odata.nextLink", out string next));
            Assert.Equal("https://graph.example/v1.0/users?$skiptoken=ab", next);
            Assert.True(page.TryGetJsonNodes("value", out ICollection<JsonVal> items));
            Assert.Equal(new[] { JsonValueType.Node, JsonValueType.Atom, JsonValueType.Node }, items.Select(i => i.Type).ToArray());

            JsonNode first = items.First().GetNodeValue();
            Assert.Equal("true", first.Properties["accountEnabled"].GetValue());
            Assert.Equal(JsonValueType.Null, first.Properties["manager"].Type);
            Assert.False(first.TryGetProperty("manager", out _));
            Assert.True(first.TryGetJsonNode("address", out JsonNode address));
            Assert.True(address.TryGetProperty("city", out string city));
            Assert.Equal("Line \"A\"", city);
            Assert.False(first.TryGetJsonNode("id", out _));
            Assert.Equal("{\"city\":\"Line \\\"A\\\"\"}", first.Properties["address"].GetValue());

            // A top-level array gives each object as a node (the Management Activity API content).
            Assert.Equal(new[] { "1", "2" },
                JsonDeserializer.Deserialize("[{\"id\":\"1\"},{\"id\":\"2\"}]").Select(n => n.Properties["id"].GetValue()).ToArray());
        }

        [Fact]
        public void MalformedText_IsRefused()
        {
            Assert.False(JsonDeserializer.TryDeserialize("{\"value\":[{\"id\":\"1\"}", out var nodes));
            Assert.Null(nodes);
            Assert.False(JsonDeserializer.TryDeserialize("{\"id\":tru}", out _));
            Assert.Throws<FormatException>(() => JsonDeserializer.DeserializeValue("[\"a\"] x"));
            Assert.Throws<FormatException>(() => JsonDeserializer.DeserializeValue("\"bad \\q escape\""));
        }

        private sealed class TextResponse : WebResponse
        {
            private readonly string body;
            public TextResponse(string body) { this.body = body; }
            public override Stream GetResponseStream() => new MemoryStream(Encoding.UTF8.GetBytes(body));
        }

        [Fact]
        public void PagedReply_GivesTheNextPageLink()
        {
            var page = WebResponseConverter.ConvertWebResponseToMsGraphResponse(new TextResponse(
                "{\"@odata.nextLink\":\"https://graph.example/v1.0/users?$skiptoken=X1\",\"value\":[{\"id\":\"1\"}]}"));
            Assert.Equal("https://graph.example/v1.0/users?$skiptoken=X1", page.NextLink);
        }
    }
}
