using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DDC.API;
using Xunit;

namespace Security.Tests
{
    public class P075DdcApiTests
    {
        // Pages through a source's documents on a loopback service until the paging reference is 0;
        // every request goes to the versioned integration API.
        [Fact]
        public void ReadSensitiveDocuments_FollowsPagingReference()
        {
            var asked = new List<string>();
            var docs = ReadFromLoopback(asked,
                "{\"qsVersion\":\"1.0\",\"data\":{\"documents\":[{\"pageId\":7,\"pageUrl\":\"a\",\"classifications\":[]}],\"pagingReference\":5,\"lastDatabaseIndexRebuild\":\"r1\"}}",
                "{\"qsVersion\":\"1.0\",\"data\":{\"documents\":[{\"pageId\":8,\"pageUrl\":\"b\",\"classifications\":[]}],\"pagingReference\":0,\"lastDatabaseIndexRebuild\":\"r1\"}}");
            Assert.Equal(new[] { 7, 8 }, docs);
            Assert.Equal("/integration-api/v1/ixdevo/documents?pageCount=10&continuationRef=0&sourceId=3", asked[0]);
            Assert.Equal("/integration-api/v1/ixdevo/documents?pageCount=10&continuationRef=5&sourceId=3&lastDatabaseIndexRebuild=r1", asked[1]);
        }

        // A rebuilt index reported partway through paging discards the pages read so far and
        // pages again from reference 0.
        [Fact]
        public void ReadSensitiveDocuments_RestartsFromZero_WhenTheIndexWasRebuilt()
        {
            var asked = new List<string>();
            var docs = ReadFromLoopback(asked,
                "{\"qsVersion\":\"1.0\",\"data\":{\"documents\":[{\"pageId\":7,\"pageUrl\":\"a\",\"classifications\":[]}],\"pagingReference\":5,\"lastDatabaseIndexRebuild\":\"r1\"}}",
                "{\"qsVersion\":\"1.0\",\"data\":{\"documents\":[{\"pageId\":8,\"pageUrl\":\"b\",\"classifications\":[]}],\"pagingReference\":6,\"lastDatabaseIndexRebuild\":\"r2\",\"databaseRebuiltSinceLastRequest\":true}}",
                "{\"qsVersion\":\"1.0\",\"data\":{\"documents\":[{\"pageId\":9,\"pageUrl\":\"c\",\"classifications\":[]}],\"pagingReference\":0,\"lastDatabaseIndexRebuild\":\"r2\"}}");
            Assert.Equal(new[] { 9 }, docs);
            Assert.EndsWith("continuationRef=0&sourceId=3&lastDatabaseIndexRebuild=r2", asked[2]);
        }

        // Answers one request per body on a loopback service and returns the page ids read.
        static IEnumerable<int> ReadFromLoopback(List<string> asked, params string[] bodies)
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            var server = Task.Run(() =>
            {
                foreach (var body in bodies)
                {
                    var ctx = http.GetContext();
                    asked.Add(ctx.Request.Url.PathAndQuery);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });
            try
            {
                var accessor = new ApiAccessor($"http://127.0.0.1:{port}", "u", "p", new NullLogWriter());
                var docs = accessor.ReadSensitiveDocuments(new[] { new IxdevoSource { Id = 3 } }).Select(d => d.PageId).ToList();
                Assert.True(server.Wait(30000));
                return docs;
            }
            finally { http.Close(); }
        }
    }
}
