using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using Common.Logging;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.O365.Spa.AzureApi;
using Xunit;
using SitCancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;

namespace Security.Tests
{
    /// <summary>
    /// Cloud connection of the SharePoint Online auditor (Ellavan.O365.Spa.AzureApi) against a
    /// loopback server that answers both the token endpoint and the API.
    /// </summary>
    public class P119SpaAzureApiTests
    {
        private sealed class LoopbackCloud : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly Queue<int> ApiStatuses = new Queue<int>();
            public int TokenStatus = 200;
            public int TokenCalls, ApiCalls;
            public string TokenBody, LastAuthorization;

            public LoopbackCloud()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Base = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Base);
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Base { get; }

            private void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (Exception) { return; }
                    int status;
                    string body;
                    if (ctx.Request.Url.AbsolutePath.EndsWith("/oauth2/token"))
                    {
                        TokenCalls++;
                        TokenBody = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                        status = TokenStatus;
                        body = status == 200
                            ? "{\"token_type\":\"Bearer\",\"access_token\":\"tok-1\",\"expires_in\":3600}"
                            : "{\"error\":\"invalid_client\",\"error_description\":\"Bad secret.\\r\\nTrace ID: 42\"}";
                    }
                    else
                    {
                        ApiCalls++;
                        LastAuthorization = ctx.Request.Headers["Authorization"];
                        status = ApiStatuses.Count > 0 ? ApiStatuses.Dequeue() : 200;
                        if (status == 429)
                            ctx.Response.AddHeader("Retry-After", "0");
                        body = "{\"value\":[]}";
                    }
                    ctx.Response.StatusCode = status;
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }

            public void Dispose() => listener.Close();
        }

        private static CloudConnection Connect(LoopbackCloud cloud, int throttlingRetries)
        {
            ILog log = LogManager.GetLogger("P119");
            var handler = new AzureCloudErrorHandler(throttlingRetries, 0, TimeSpan.Zero, log);
            var secret = new SecureString();
            foreach (char c in "s3cret")
                secret.AppendChar(c);
            var options = new CloudConnectionOptions
            {
                Tenant = "contoso.onmicrosoft.com",
                ClientAppId = "app-1",
                Secret = secret,
                RequestTimeout = TimeSpan.FromSeconds(30),
                WebRequestOptions = new RequestOptions { TimeOut = TimeSpan.FromSeconds(10) },
                ErrorHandler = handler,
            };
            var tokenOptions = new TokenRequestOptions(cloud.Base + "{0}") { MinGapBeforeExpiration = TimeSpan.FromMinutes(1), ErrorHandler = handler };
            return new CloudConnection(options, tokenOptions, log);
        }

        private static string Read(WebResponse response)
        {
            using (response)
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
        }

        [Fact]
        public void GetSignsInOnceSendsTheBearerTokenAndRetriesAThrottledCall()
        {
            using (var cloud = new LoopbackCloud())
            {
                var connection = Connect(cloud, 1);
                cloud.ApiStatuses.Enqueue(429);

                Assert.Equal("{\"value\":[]}", Read(connection.Get(cloud.Base + "sites/1", null, SitCancellationToken.None)));
                Assert.Equal("{\"value\":[]}", Read(connection.Get(cloud.Base + "sites/2", null, SitCancellationToken.None)));

                Assert.Equal(1, cloud.TokenCalls);
                Assert.Contains("grant_type=client_credentials", cloud.TokenBody);
                Assert.Contains("client_secret=s3cret", cloud.TokenBody);
                Assert.Equal(3, cloud.ApiCalls);
                Assert.Equal("Bearer tok-1", cloud.LastAuthorization);
            }
        }

        [Fact]
        public void ThrottlingPastTheLimitAndARefusedSignInEndTheCall()
        {
            using (var cloud = new LoopbackCloud())
            {
                cloud.ApiStatuses.Enqueue(429);
                var throttled = Assert.ThrowsAny<Exception>(() => Connect(cloud, 0).Get(cloud.Base + "sites/1", null, SitCancellationToken.None));
                Assert.True(HttpStatusCodeHandler.CheckHttpStatusCodedError(throttled, new[] { 429 }));
                Assert.Equal(1, cloud.ApiCalls);

                cloud.TokenStatus = 400;
                var refused = Assert.ThrowsAny<Exception>(() => Connect(cloud, 0).Get(cloud.Base + "sites/1", null, SitCancellationToken.None));
                // The endpoint's reason is read where its reply can be read twice (not under Mono,
                // whose error streams cannot rewind): else the refusal itself ends the call.
                var cause = AsyncResultException.UnwrapAsyncException(refused);
                Assert.True((cause as GraphAPIAuthException)?.ErrorCode == "invalid_client"
                    || HttpStatusCodeHandler.CheckHttpStatusCodedError(cause, new[] { 400 }), cause.ToString());
                Assert.Equal(1, cloud.ApiCalls);
            }
        }
    }
}
