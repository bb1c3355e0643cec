using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.MsGraphConnectionHelper;
using Xunit;

namespace Security.Tests
{
    public class P050MsGraphConnectionHelperTests
    {
        // A Graph connection whose first reads fail, as while Azure AD still applies a new consent.
        private sealed class SlowConsentConnection : GraphApiConnectionBase
        {
            private int _failuresLeft;
            public int Reads;

            public SlowConsentConnection(int failures)
                : base(new CloudConnection("contoso.onmicrosoft.com", "app-1", null, new Ellavan.Common.AzureAd.ApiEndpointConfig())) { _failuresLeft = failures; }

            public override GraphApiVersion GraphApiVersion { get; set; }

            protected override string CreateUrl(string resourcePath, string queryParameters) => resourcePath;

            public override WebResponse Get(string resourcePath, string queryParameters = null, Dictionary<string, string> addHeaders = null)
            {
                Reads++;
                if (_failuresLeft-- > 0)
                    throw new WebException("AADSTS65001: consent not yet applied", WebExceptionStatus.ProtocolError);
                return new PageResponse("{\"value\":[]}");
            }
        }

        private sealed class PageResponse : WebResponse
        {
            private readonly byte[] _body;
            public PageResponse(string body) { _body = Encoding.UTF8.GetBytes(body); }
            public override Stream GetResponseStream() => new MemoryStream(_body);
            public override long ContentLength { get => _body.Length; set { } }
        }

        [Fact]
        public void BasicAuthConnection_WaitsForConsent_ThenGivesUp()
        {
            var late = new SlowConsentConnection(2);
            new BasicAuthConnectionVerifier(5, 1).Verify(late, "app-1");
            Assert.Equal(3, late.Reads);

            var never = new SlowConsentConnection(int.MaxValue);
            var e = Assert.Throws<TimeoutException>(() => new BasicAuthConnectionVerifier(2, 1).Verify(never, "app-1"));
            Assert.IsType<WebException>(e.InnerException);
            Assert.Equal(2, never.Reads);
        }
    }
}
