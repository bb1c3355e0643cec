using System;
using System.Collections.Generic;
using System.Linq;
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
